/*
 * Holds one world of the map as asset data: a title with localization key, level catalog,
 * background, level and road positions, scrollable map art, and decoration sprites with positions
 * and sizes.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
namespace MissionMoon
{
    [Serializable]
    public sealed class MapDecoration
    {
        [InspectorName("Изображение")]
        public Sprite sprite;
        [InspectorName("Положение на карте")]
        [Tooltip("От левого верхнего края прокручиваемой карты. Отрицательный Y направлен вниз.")]
        public Vector2 position;
        [InspectorName("Размер")]
        public Vector2 size = new Vector2(240f, 160f);
    }
    /// <summary>
    /// MovedFrom lets serialized data naming this type under the listed namespace and assembly
    /// still load as WorldData.
    /// </summary>
    [MovedFrom(true, "Kolobok", "Kolobok.Runtime", "WorldData")]
    public sealed class WorldData : ScriptableObject
    {
        public string title = "Лунные равнины";
        public string titleKey;
        public string LocalizedTitle => GameText.T(titleKey, title);
        public LevelCatalog levels;
        public Sprite background;
        public Color backgroundColor = new Color(.96f,.95f,.91f,1f);
        public Color mapTint = Color.white;
        /// <summary>
        /// Both arrays start empty rather than null.
        /// </summary>
        public Vector2[] levelPositions = Array.Empty<Vector2>();
        public Vector2[] roadPositions = Array.Empty<Vector2>();
        [Header("Прокручиваемая карта")]
        public Texture2D mapTerrain;
        public Sprite mapThumbnail;
        [HideInInspector] public bool compositionInitialized;
        [Header("Техника на карте области")]
        public MapDecoration[] mapDecorations = Array.Empty<MapDecoration>();
    }
}
