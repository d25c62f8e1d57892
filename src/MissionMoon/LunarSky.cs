/*
 * Lays out a full-view sky for an orthographic camera, in edit mode too: LunarSpace stretches the
 * background sprite over the view, places an Earth sprite and a landscape strip, and positions,
 * sizes and colours each star renderer. It reruns the layout on enable, on validate and in every
 * LateUpdate. Star data comes from a shared LunarSkySettings asset for the indices it has
 * positions for, and otherwise from the component's own sprites and fields; both use the same
 * size, colour and twinkle formulas. Configure takes world art from the level's ground brush and
 * seeds small composition offsets from the maze seed. LunarStars separately pulses UI images on
 * unscaled time.
 */
using UnityEngine;

namespace MissionMoon
{
    /// <summary>
    /// Общая настройка неба и мерцающих звёзд для меню, карты и уровней.
    /// </summary>
    [CreateAssetMenu(menuName = "Лунный Заяц/Общее звёздное небо")]
    public sealed class LunarSkySettings : ScriptableObject
    {
        public Sprite sky, star, point;
        /// <summary>
        /// Stars with an index past this array's length use LunarSpace's local settings instead.
        /// </summary>
        [HideInInspector] public Vector2[] positions = new Vector2[0];
        [InspectorName("Интенсивность мерцания"), Range(0, 1)] public float twinkleIntensity = 0.12f;
        [InspectorName("Скорость мерцания"), Range(0.01f, 0.5f)] public float twinkleSpeed = 0.12f;
        [InspectorName("Яркость звёзд"), Range(0, 1)] public float brightness = 0.85f;
        [InspectorName("Размер крупных звёзд"), Range(0.008f, 0.05f)] public float largeDiameter = 0.038f;

        /// <summary>
        /// Every 29th index (0, 29, 58, …) is a large star; all others use the point sprite.
        /// </summary>
        public Sprite StarSprite(int index) => index % 29 == 0 ? star : point;

        /// <summary>
        /// Small stars range from 0.0018 to 0.00345 of the view height; index 7 gives 7 % 4 = 3, so
        /// 0.0018 + 3 × 0.00055 = 0.00345.
        /// </summary>
        public float Diameter(int index) => index % 29 != 0 ? 0.0018f + index % 4 * 0.00055f : largeDiameter;

        public Color StarColor(int index, float seconds)
        {
            bool large = index % 29 == 0;
            // Small stars whose index is a multiple of 3 are warm; the others are cool blue.
            Color color = large ? Color.white : index % 3 == 0 ? new Color(1.00f, 0.93f, 0.79f) : new Color(0.79f, 0.88f, 1.00f);
            // Base alpha for index 4 is 0.85 × (0.38 + 4 × 0.105) = 0.68 before twinkle; small
            // stars twinkle at 0.55 of the configured intensity.
            color.a = Mathf.Clamp01(brightness * (large ? 0.9f : 0.38f + index % 5 * 0.105f)
                * LunarSpace.Twinkle(seconds, index, twinkleIntensity * (large ? 1 : 0.55f), twinkleSpeed));
            return color;
        }
    }

    [ExecuteAlways]
    public sealed class LunarSpace : MonoBehaviour
    {
        public SpriteRenderer background;
        [Tooltip("Общие параметры неба для меню, карты и уровней. При назначении заменяет локальные настройки звёзд.")]
        public LunarSkySettings skySettings;
        /// <summary>The area sky/ground/map art currently supplied by the selected level.</summary>
        [Header("Оформление текущего мира")]
        [Tooltip("При загрузке уровня выбирается автоматически из его кисти грунта.")]
        public LunarWorldArt appearance;
        public SpriteRenderer earth;
        public SpriteRenderer craters;
        public Sprite dreamSky, dreamStar;
        public Sprite legacySky, legacyStar;
        [InspectorName("Маленькая звезда-точка")] public Sprite pointStar;
        public SpriteRenderer[] stars = new SpriteRenderer[0];
        public Vector2[] positions = new Vector2[0];
        public Vector2 earthPosition = new Vector2(0.62f, 0.48f);
        [Range(0.05f, 0.4f)] public float earthDiameter = 0.18f;
        [Range(1, 1.4f)] public float craterWidth = 1.08f;
        [Range(0, 0.2f)] public float compositionVariation = 0.025f;
        [Header("Звёзды и мягкое мерцание")]
        [InspectorName("Интенсивность мерцания"), Tooltip("Относительное изменение яркости. 0 полностью выключает мерцание. Каждая звезда мерцает в своём ритме.")]
        [Range(0f, 1f)] public float twinkleAmplitude = 0.12f;
        [InspectorName("Скорость мерцания"), Tooltip("Частота в герцах. 0.12 — один плавный цикл примерно за 8 секунд.")]
        [Range(0.01f, 0.5f)] public float twinkleSpeed = 0.12f;
        [InspectorName("Яркость звёзд"), Range(0f, 1f)] public float starBrightness = 0.85f;
        [InspectorName("Размер крупных звёзд"), Range(0.008f, 0.04f)] public float largeStarDiameter = 0.025f;

        Camera view;
        /// <summary>
        /// Stays true until Configure decides otherwise, so Earth and landscape are laid out before
        /// any level is applied.
        /// </summary>
        bool dreams = true;
        Vector2 earthOffset;
        float craterOffset;

        void OnEnable() { view = GetComponent<Camera>(); Layout(); }
        void OnValidate() { Layout(); }

        public void Configure(LevelData data)
        {
            if (!data) return;
            var tile = data.groundBrush as GroundSpriteTile;
            appearance = tile ? tile.appearance : null;
            // Earth and landscape stay visible when the brush carries world art or has exactly
            // 1024 connected sprites; otherwise they are hidden.
            dreams = appearance || tile && tile.connectedSprites != null && tile.connectedSprites.Length == 1024;
            // The same maze seed always gives the same Earth offset and landscape shift; a level
            // without maze settings uses seed 0.
            var random = new System.Random((data.mazeSettings != null ? data.mazeSettings.seed : 0) ^ 0x39a17);
            // Each axis moves by up to ±compositionVariation, and the landscape by up to ±0.0125
            // of the view width.
            earthOffset = new Vector2((float)(random.NextDouble() * 2 - 1), (float)(random.NextDouble() * 2 - 1)) * compositionVariation;
            craterOffset = ((float)random.NextDouble() - 0.5f) * 0.025f;
            if (earth) earth.gameObject.SetActive(dreams);
            if (craters) craters.gameObject.SetActive(dreams);
            Layout();
        }

        /// <summary>Пульсация звезды с индивидуальной фазой и собственной частотой (без таймера-тряски).</summary>
        public static float Twinkle(float seconds, int index, float intensity, float speed)
        {
            float phase = index * 2.399963f;
            // The index scales the frequency by 0.8 to 1.22; with speed 0.12, index 3 pulses at
            // 0.12 × 1.01 ≈ 0.121 Hz.
            float frequency = Mathf.Max(0, speed) * (0.8f + index % 7 * 0.07f);
            // Intensity is clamped to 0–1, so the factor stays within 1 ± intensity; 0.12 gives
            // 0.88 to 1.12.
            return 1 + Mathf.Clamp01(intensity) * Mathf.Sin(seconds * frequency * Mathf.PI * 2 + phase);
        }

        void LateUpdate() { Layout(); }

        void Layout()
        {
            // The camera is looked up again because OnValidate can call Layout before OnEnable has
            // cached it.
            if (!view) view = GetComponent<Camera>();
            if (!view || !view.orthographic) return;
            float h = view.orthographicSize * 2, w = h * view.aspect;
            if (background)
            {
                // Sky priority: shared settings, then world art, then the dream sky (only while
                // dreams is set), then the legacy sky.
                background.sprite = skySettings && skySettings.sky ? skySettings.sky : appearance && appearance.sky ? appearance.sky : dreams && dreamSky ? dreamSky : legacySky;
                // The world art tint applies only when no shared settings are assigned.
                background.color = skySettings ? Color.white : appearance ? appearance.skyTint : Color.white;
                if (background.sprite)
                {
                    background.transform.localPosition = new Vector3(0, 0, 40);
                    // Non-uniform scale fills exactly w × h and ignores the sprite's own aspect
                    // ratio.
                    background.transform.localScale = new Vector3(w / background.sprite.bounds.size.x, h / background.sprite.bounds.size.y, 1);
                }
            }
            if (dreams && earth && earth.sprite)
            {
                // World art sets Earth's position directly, replacing the seeded offset.
                var p = appearance ? appearance.earthPosition : earthPosition + earthOffset;
                earth.transform.localPosition = new Vector3(p.x * w * .5f, p.y * h * .5f, 38);
                earth.transform.localScale = Vector3.one * (earthDiameter * h / earth.sprite.bounds.size.y);
            }
            if (dreams && craters)
            {
                if (appearance && appearance.landscape) craters.sprite = appearance.landscape;
                // Brightness scales only RGB; alpha is the tint's own.
                craters.color = new Color(appearance ? appearance.landscapeTint.r * appearance.landscapeBrightness : 1,
                    appearance ? appearance.landscapeTint.g * appearance.landscapeBrightness : 1,
                    appearance ? appearance.landscapeTint.b * appearance.landscapeBrightness : 1,
                    appearance ? appearance.landscapeTint.a : 1);
                if (craters.sprite)
                {
                    // Without world art, the sprite keeps its aspect ratio: at w = 10, craterWidth
                    // 1.08 and a 4 × 1 sprite it is 10.8 wide and 2.7 high.
                    float craterHeight = appearance ? h * appearance.landscapeHeight : w * craterWidth / craters.sprite.bounds.size.x * craters.sprite.bounds.size.y;
                    craters.transform.localScale = new Vector3(w * craterWidth / craters.sprite.bounds.size.x, craterHeight / craters.sprite.bounds.size.y, 1);
                    // The strip's bottom edge sits 1% of the view height below the view's lower
                    // edge.
                    craters.transform.localPosition = new Vector3(craterOffset * w, -h * .5f + craterHeight * .5f - .01f * h, 37);
                }
            }
            for (int i = 0; i < stars.Length; i++) if (stars[i])
            {
                if (skySettings && i < skySettings.positions.Length)
                {
                    stars[i].sprite = skySettings.StarSprite(i);
                    // A renderer without a sprite is skipped and keeps its previous transform and
                    // colour.
                    if (!stars[i].sprite) continue;
                    var p = skySettings.positions[i];
                    stars[i].transform.localPosition = new Vector3(p.x * w * .5f, p.y * h * .5f, 39);
                    stars[i].transform.localScale = Vector3.one * (h * skySettings.Diameter(i) / stars[i].sprite.bounds.size.y);
                    // In edit mode time is held at 0, so shared-settings stars show a fixed
                    // twinkle value.
                    stars[i].color = skySettings.StarColor(i, Application.isPlaying ? Time.time : 0);
                    continue;
                }
                bool large = i % 29 == 0;
                stars[i].sprite = large ? (dreams && dreamStar ? dreamStar : legacyStar) : pointStar ? pointStar : legacyStar;
                if (!stars[i].sprite) continue;
                // Stars without a local position are placed at the centre.
                var point = i < positions.Length ? positions[i] : Vector2.zero;
                stars[i].transform.localPosition = new Vector3(point.x * w * .5f, point.y * h * .5f, 39);
                float d = h * (large ? largeStarDiameter : 0.0018f + i % 4 * 0.00055f);
                stars[i].transform.localScale = Vector3.one * (d / stars[i].sprite.bounds.size.y);
                float alpha = starBrightness * (large ? .9f : .38f + i % 5 * .105f);
                // The local path twinkles only in play mode; in edit mode it shows the plain
                // alpha.
                if (Application.isPlaying) alpha *= Twinkle(Time.time, i, twinkleAmplitude * (large ? 1 : 0.55f), twinkleSpeed);
                var color = large ? Color.white : i % 3 == 0 ? new Color(1, .93f, .79f) : new Color(.79f, .88f, 1);
                color.a = Mathf.Clamp01(alpha);
                stars[i].color = color;
            }
        }
    }

    /// <summary>Очень медленное, совершенно неподвижное мерцание системных огоньков.</summary>
    public sealed class LunarStars : MonoBehaviour
    {
        public UnityEngine.UI.Image[] stars = new UnityEngine.UI.Image[0];
        public float[] phases = new float[0];
        public float[] speeds = new float[0];
        void Update()
        {
            for (int i = 0; i < stars.Length; i++) if (stars[i])
            {
                // Defaults are phase = index and 0.5 radians per second when the arrays are
                // shorter than stars.
                float phase = i < phases.Length ? phases[i] : i;
                float speed = i < speeds.Length ? speeds[i] : .5f;
                // Alpha swings between 0.2 and 0.75; unscaled time keeps the pulse going while
                // timeScale is 0.
                stars[i].color = new Color(.75f, .87f, 1, .2f + .55f * (.5f + .5f * Mathf.Sin(Time.unscaledTime * speed + phase)));
            }
        }
    }
}
