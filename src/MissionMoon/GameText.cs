/*
 * Looks up localized interface strings in two localization assets loaded from Resources: a main
 * table and a defaults table, both cached in static fields. The cache is cleared when play mode
 * starts. T tries the main table (given the defaults), then the defaults, then the fallback or the
 * key, and then formats the result with the invariant culture. SetLanguage lowercases and saves
 * the code through GameSaveStore, then raises LanguageChanged so subscribers redraw their text.
 * Language itself returns "ru".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
namespace MissionMoon {
public static class GameText {
    static GameLocalization table, defaults;
    public static GameLocalization Defaults => defaults ? defaults : (defaults = Resources.Load<GameLocalization>("Localization/InterfaceTextDefaults"));
    public static string[] AvailableLanguages {
        get {
            // The main table's default language comes first, or "ru" if the table fails to load.
            // After it come each distinct non-blank language from either table, in order of first
            // appearance.
            var codes = new List<string>{Table ? Table.defaultLanguage : "ru"};
            foreach(var source in new[]{Table,Defaults})
                if(source&&source.entries!=null)foreach(var entry in source.entries) if(entry!=null&&entry.values!=null)
                    foreach(var value in entry.values) if(value!=null&&!string.IsNullOrWhiteSpace(value.language)&&!codes.Contains(value.language))codes.Add(value.language);
            return codes.ToArray();
        }
    }
    public static string LanguageName(string code)=>code switch{
        "ru"=>"Русский","en"=>"English","de"=>"Deutsch","fr"=>"Français","es"=>"Español",_=>code
    };
    public static event Action LanguageChanged;
    public static GameLocalization Table { get => table?table:(table=Resources.Load<GameLocalization>("Localization/GameLocalization")); set=>table=value; }
    public static string Language=>"ru";
    public static void SetLanguage(string code){
        if(string.IsNullOrEmpty(code))return;
        GameSaveStore.SetString("Language",code.ToLowerInvariant());GameSaveStore.Save();
        LanguageChanged?.Invoke();
    }
    public static string T(string key,string fallback,params object[] args){
        string text=Table?Table.Resolve(Defaults,key,Language):null;
        if(string.IsNullOrEmpty(text)&&Defaults)text=Defaults.Lookup(key,Language);
        // A null fallback shows the key itself, so missing text is still visible.
        if(string.IsNullOrEmpty(text))text=fallback??key;
        // A format string that doesn't match the arguments returns the unformatted text instead of
        // throwing.
        if(args!=null&&args.Length>0)try{return string.Format(CultureInfo.InvariantCulture,text,args);}catch(FormatException){return text;}
        return text;
    }
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetForPlay(){table=null;defaults=null;}
}
}
