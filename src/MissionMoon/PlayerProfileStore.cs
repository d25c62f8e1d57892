/*
 * Stores the player inventory as JSON under one key in GameSaveStore. Read never returns null:
 * missing or unreadable data yields a new inventory, and every result is normalised. Save
 * normalises, writes, flushes and then raises Changed; RewardVictory saves only when the inventory
 * reports that the reward changed it.
 */
using System;
using UnityEngine;

namespace MissionMoon
{
    public static class PlayerProfileStore
    {
        const string Key="Profile.v1";
        public static event Action Changed;

        public static Core.PlayerInventory Read()
        {
            Core.PlayerInventory profile=null;
            string raw=GameSaveStore.GetString(Key,"");
            if(!string.IsNullOrEmpty(raw))
            {
                try{profile=JsonUtility.FromJson<Core.PlayerInventory>(raw);}
                catch(ArgumentException){Debug.LogWarning("Не удалось прочитать профиль игрока.");}
            }
            if(profile==null)profile=new Core.PlayerInventory();
            profile.Normalize();
            return profile;
        }

        public static void Save(Core.PlayerInventory profile)
        {
            profile.Normalize();
            GameSaveStore.SetString(Key,JsonUtility.ToJson(profile));
            GameSaveStore.Save();
            if(Changed!=null)Changed();
        }

        public static void RewardVictory(string token,string levelId,int crystals)
        {
            var profile=Read();
            if(profile.RewardVictory(token,levelId,crystals))Save(profile);
        }
    }
}
