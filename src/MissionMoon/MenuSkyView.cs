/*
 * Every LateUpdate sets each star image's sprite, colour, anchor and size from the settings asset.
 * It handles only as many stars as both the image array and the positions array hold, and skips
 * empty slots.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// Places the menu's star images inside this object's rect using the
    /// positions, sprites, colors and sizes from the sky settings.
    /// </summary>
    public sealed class MenuSkyView : MonoBehaviour
    {
        public LunarSkySettings settings;
        public Image[] stars = new Image[0];

        void LateUpdate()
        {
            if (!settings) return;
            Rect bounds = ((RectTransform)transform).rect;
            for (int i = 0; i < stars.Length && i < settings.positions.Length; i++)
            {
                if (!stars[i]) continue;
                Image image = stars[i];
                Vector2 normalized = settings.positions[i];
                image.sprite = settings.StarSprite(i);
                // Passes unscaled time, so the colour input keeps advancing while the time scale
                // is 0.
                image.color = settings.StarColor(i, Time.unscaledTime);
                RectTransform t = image.rectTransform;
                // Positions in [-1, 1] map to anchors in [0, 1]. Example: (0, 0) is the centre and
                // (-1, 1) the top-left corner.
                t.anchorMin = t.anchorMax = (normalized + Vector2.one) * 0.5f;
                t.anchoredPosition = Vector2.zero;
                // The height is a fraction of the rect's height, and the width follows the
                // sprite's aspect. Example: rect height 600 and Diameter 0.05 give 30 tall, so a
                // 64×32 sprite becomes 60×30.
                float diameter = bounds.height * settings.Diameter(i);
                t.sizeDelta = new Vector2(image.sprite
                    ? diameter * image.sprite.rect.width / image.sprite.rect.height : diameter,
                    diameter);
            }
        }
    }
}
