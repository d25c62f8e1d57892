/*
 * Plays an idle animation on an image by switching sprites on an unscaled clock. Until it
 * succeeds, it tries to load exactly three sprites from Resources and expand them into a ten-step,
 * eight-second schedule, retrying from Update. After that load each frame shows the last sprite
 * whose start time has passed. Each resolve also hands the image to RabbitBreathing.Bind.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    public sealed class MapRabbitIdle : MonoBehaviour
    {
        public Image image;
        public Sprite[] frames = new Sprite[0];
        public float[] frameTimes = new float[0];
        [Min(0.1f)] public float duration = 1f;
        bool newFramesLoaded;

        void OnEnable()
        {
            ResolveAppearance();
        }

        public void ResolveAppearance()
        {
            if (!image) image = GetComponent<Image>();
            if (!image) image = GetComponentInChildren<Image>(true);
            if (!image) return;
            if (!newFramesLoaded)
            {
                Sprite[] loaded = Resources.LoadAll<Sprite>("UI/Rabbit/MapIdle");
                // An ordinal sort by name fixes the frame order whatever order LoadAll returns.
                Array.Sort(loaded, (a, b) => string.CompareOrdinal(a.name, b.name));
                if (loaded.Length == 3)
                {
                    // Indices into the three sorted sprites. The matching frameTimes entry is each
                    // step's start second within the eight-second loop.
                    int[] order = { 0, 1, 2, 1, 0, 1, 2, 1, 0, 0 };
                    frames = new Sprite[order.Length];
                    for (int i = 0; i < order.Length; i++) frames[i] = loaded[order[i]];
                    frameTimes = new[] { 0f, 3.05f, 3.12f, 3.21f, 3.28f, 6.60f, 6.67f, 6.76f, 6.83f, 8f };
                    duration = 8f;
                    image.sprite = frames[0];
                    newFramesLoaded = true;
                }
            }
            RabbitBreathing.Bind(image, false);
        }

        void Update()
        {
            // Keeps retrying the load each frame until the three-sprite set has been found once.
            if (!newFramesLoaded) ResolveAppearance();
            if (!image || frames.Length == 0) return;
            float elapsed = Mathf.Repeat(Time.unscaledTime, duration);
            int index = 0;
            // Picks the last step whose start is not after the elapsed time. Example: 3.15 s
            // selects index 2 (3.12 ≤ 3.15 < 3.21), which is loaded[2].
            for (int i = 0; i < frameTimes.Length && i < frames.Length; i++)
                if (elapsed >= frameTimes[i]) index = i;
            image.sprite = frames[index];
        }
    }
}
