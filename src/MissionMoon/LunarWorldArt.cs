/*
 * Art for one world: sky and landscape sprites, ground and map materials, a map pad sprite, sky
 * and landscape tints, an Earth position and a landscape height. LunarSpace reads the sky, tints,
 * brightness, Earth position, landscape sprite and height once Configure finds this asset on a
 * level's ground brush.
 */
using UnityEngine;

namespace MissionMoon
{
    [CreateAssetMenu(menuName = "Лунный Заяц/Оформление мира")]
    public sealed class LunarWorldArt : ScriptableObject
    {
        [Header("Фон и грунт одного мира")]
        [InspectorName("Небо")] public Sprite sky;
        [InspectorName("Лунный рельеф")] public Sprite landscape;
        [InspectorName("Материал грунта")] public Material groundMaterial;
        [Tooltip("Палитра карты, полученная из изображения фона уровня. Общий оттенок задаётся полем Оттенок рельефа.")] public Material mapPalette;
        [Tooltip("Отдельное изображение площадки уровня в цветах области.")] public Sprite mapPad;
        [InspectorName("Оттенок неба")] public Color skyTint = Color.white;
        [InspectorName("Оттенок рельефа")] public Color landscapeTint = Color.white;
        /// <summary>
        /// LunarSpace multiplies only the landscape tint's RGB by this value and leaves its alpha;
        /// a white tint at 0.85 becomes (0.85, 0.85, 0.85, 1).
        /// </summary>
        [InspectorName("Яркость фона в уровне"), Range(.5f, 1), Tooltip("Только лунный рельеф за лабиринтом. 1 — исходная яркость; карта, тайлы, небо и звёзды не меняются.")] public float landscapeBrightness = .85f;

        /// <summary>Общее положение на карте и в уровнях.</summary>
        [Header("Земля в небе области")]
        [InspectorName("Положение Земли"), Tooltip("Общее положение на карте и в уровнях. Координаты от -1 до 1: (0,0) — центр экрана.")] public Vector2 earthPosition = new Vector2(.62f, .48f);
        /// <summary>Universally displayed height of the authored landscape image.</summary>
        [Tooltip("Высота всего изображения рельефа, включая прозрачную область, относительно экрана."), Range(.4f, .85f)] public float landscapeHeight = .64f;
    }
}
