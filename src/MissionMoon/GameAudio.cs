/*
 * Keeps one audio object alive across scenes, with two music sources that crossfade between themes
 * and one source for one-shot sounds. A hook that runs before the first scene loads creates it
 * from the Audio/GameAudio resource prefab, or as a bare component if that prefab is missing. Any
 * later copy destroys its own object in Awake. SetTheme starts a new clip on the track that is not
 * the current target, and StepMusic in Update moves each track's gain toward 1 or 0 over
 * fadeSeconds, stopping a track once it is silent. Muting follows GameOptions, and buttons in the
 * scene get a click cue, rescanned every half second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>Постоянный аудиоменеджер игры.</summary>
    public sealed class GameAudio : MonoBehaviour
    {
        [InspectorName("Музыка и звуки")]
        public GameAudioSettings settings;
        public AudioSource music;
        public AudioSource sound;
        [HideInInspector] public AudioClip crystal;
        [HideInInspector] public AudioClip part;
        [HideInInspector] public AudioClip hurt;
        [HideInInspector] public AudioClip win;

        /// <summary>
        /// The second music track for crossfades; a child named "Music crossfade" is reused if one
        /// exists.
        /// </summary>
        private AudioSource alternate;
        /// <summary>
        /// The fade level of each track, from 0 to 1, indexed like tracks.
        /// </summary>
        private readonly float[] gains = new float[2];
        /// <summary>
        /// The settings entry now on each track, which supplies that clip's own volume.
        /// </summary>
        private readonly AudioEntry[] entries = new AudioEntry[2];
        private AudioSource[] tracks;
        /// <summary>
        /// The index of the track fading in; -1 means both tracks fade out.
        /// </summary>
        private int target = -1;
        private bool hasTheme;
        private AudioClip requestedClip;
        /// <summary>
        /// Buttons that already have the click listener, so each one gets it only once.
        /// </summary>
        private readonly HashSet<Button> buttons = new HashSet<Button>();
        private int lastClickFrame = -1;
        private float scanTime;

        public static GameAudio Active { get; private set; }
        public MusicTheme CurrentTheme { get; private set; }

        private void Awake()
        {
            // A second instance, such as a prefab copy in a later scene, removes its own object
            // and leaves the existing one in place.
            if (Active && Active != this)
            {
                Destroy(gameObject);
                return;
            }

            Active = this;
            DontDestroyOnLoad(gameObject);
            InitializeSources();
        }

        private void InitializeSources()
        {
            if (!settings)
            {
                settings = GameAudioSettings.Load();
            }
            if (!music)
            {
                music = NewSource("Music");
            }
            if (!sound)
            {
                sound = NewSource("Sounds");
            }
            if (!alternate)
            {
                Transform found = transform.Find("Music crossfade");
                alternate = found ? found.GetComponent<AudioSource>() : null;
            }
            if (!alternate)
            {
                alternate = NewSource("Music crossfade");
            }

            tracks = new[] { music, alternate };
            foreach (AudioSource t in tracks)
            {
                t.playOnAwake = false;
                t.loop = true;
                t.spatialBlend = 0;
                // Music tracks start silent; StepMusic sets their volume from the gains.
                t.volume = 0;
            }
            sound.playOnAwake = false;
            sound.loop = false;
            sound.spatialBlend = 0;
            sound.volume = 1;
        }

        private AudioSource NewSource(string title)
        {
            GameObject go = new GameObject(title);
            go.transform.SetParent(transform, false);
            AudioSource result = go.AddComponent<AudioSource>();
            result.playOnAwake = false;
            return result;
        }

        private void OnEnable()
        {
            // Lets this instance take over when Active has been cleared, for example after the
            // previous instance was destroyed.
            if (!Active)
            {
                Active = this;
                InitializeSources();
            }

            // A duplicate that is about to be destroyed must not subscribe to the events.
            if (Active != this)
            {
                return;
            }

            SceneManager.sceneLoaded += SceneLoaded;
            GameOptions.Changed += ApplyOptions;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            GameOptions.Changed -= ApplyOptions;
        }

        private void OnDestroy()
        {
            if (Active == this)
            {
                Active = null;
            }
        }

        private void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            BindButtons();
        }

        private void Start()
        {
            ApplyOptions();
            BindButtons();
        }

        private void Update()
        {
            if (!settings)
            {
                return;
            }

            // Если клип темы в настройках сменился, тема перезапускается.
            if (hasTheme && settings.Music(CurrentTheme)?.clip != requestedClip)
            {
                SetTheme(CurrentTheme);
            }
            StepMusic(Time.unscaledDeltaTime);
            scanTime -= Time.unscaledDeltaTime;
            if (scanTime <= 0)
            {
                // The periodic rescan picks up buttons created at runtime, which sceneLoaded alone
                // would miss.
                scanTime = 0.5f;
                BindButtons();
            }
        }

        private void ApplyOptions()
        {
            if (tracks != null)
            {
                foreach (AudioSource track in tracks)
                {
                    if (track)
                    {
                        track.mute = !GameOptions.Music;
                    }
                }
            }
            if (sound)
            {
                sound.mute = !GameOptions.Sound;
            }
        }

        private void StepMusic(float seconds)
        {
            if (tracks == null || !settings)
            {
                return;
            }

            // The step is the share of a full fade covered this frame: with fadeSeconds 1.5, a
            // 0.03 s frame moves each gain by 0.02. Zero or negative fadeSeconds makes fades
            // instant.
            float step = settings.fadeSeconds <= 0
                ? 1
                : Mathf.Max(0, seconds) / settings.fadeSeconds;
            for (int i = 0; i < 2; i++)
            {
                gains[i] = Mathf.MoveTowards(gains[i], i == target ? 1 : 0, step);
                // Volume is the global music volume times the clip's volume times the fade gain; a
                // track with no entry plays silent.
                tracks[i].volume = Mathf.Clamp01(settings.musicVolume) *
                    Mathf.Clamp01(entries[i]?.volume ?? 0) * gains[i];
                if (i != target && gains[i] <= 0 && tracks[i].isPlaying)
                {
                    tracks[i].Stop();
                }
            }
        }

        public void SetTheme(MusicTheme theme)
        {
            if (tracks == null)
            {
                InitializeSources();
            }
            AudioEntry entry = settings ? settings.Music(theme) : null;
            AudioClip clip = entry?.clip;
            // Asking again for the current theme with the same clip does nothing, so repeated
            // calls do not restart the music.
            if (hasTheme && CurrentTheme == theme && requestedClip == clip)
            {
                return;
            }

            hasTheme = true;
            CurrentTheme = theme;
            requestedClip = clip;
            if (!clip)
            {
                // If the theme has no clip, both tracks fade out.
                target = -1;
                return;
            }
            for (int i = 0; i < 2; i++)
            {
                // If the clip is already playing on either track, for example when switching back
                // mid-fade, that track becomes the target again and fades back in without
                // restarting.
                if (tracks[i].clip == clip && tracks[i].isPlaying)
                {
                    target = i;
                    entries[i] = entry;
                    return;
                }
            }

            // Otherwise the new clip goes on the other track (track 0 when the target was -1),
            // while the old track keeps playing and fades out.
            target = target == 0 ? 1 : 0;
            tracks[target].Stop();
            tracks[target].clip = clip;
            entries[target] = entry;
            gains[target] = 0;
            tracks[target].volume = 0;
            tracks[target].Play();
            ApplyOptions();
            // With instant fades, the gains are applied now instead of on the next Update.
            if (settings.fadeSeconds <= 0)
            {
                StepMusic(0);
            }
        }

        public static void Theme(MusicTheme theme)
        {
            // Creates the manager first if none exists, so this works from any scene.
            Ensure();
            if (Active)
            {
                Active.SetTheme(theme);
            }
        }

        /// <summary>Выбирает тему по индексу мира в LunarContent.</summary>
        public static void Area(int index)
        {
            // Index 0 and any index other than 1 or 2 fall back to DreamSea.
            switch (index)
            {
                case 1: Theme(MusicTheme.RainbowBay); break;
                case 2: Theme(MusicTheme.WinterLake); break;
                default: Theme(MusicTheme.DreamSea); break;
            }
        }

        /// <summary>Находит мир по конкретному ресурсу уровня, а не по совпадению имени.</summary>
        public static void AreaForLevel(LevelData level)
        {
            LunarContent content = LunarContent.Load();
            if (content && content.worlds != null)
            {
                for (int w = 0; w < content.worlds.Length; w++)
                {
                    WorldData world = content.worlds[w];
                    if (!world || !world.levels || world.levels.levels == null)
                    {
                        continue;
                    }
                    foreach (LevelData item in world.levels.levels)
                    {
                        // A match is the same asset or any level with an equal levelId; the
                        // world's array index goes to Area.
                        if (item && level && (item == level || item.levelId == level.levelId))
                        {
                            Area(w);
                            return;
                        }
                    }
                }
            }
            // A null level, or one not found in any world, uses world 0.
            Area(0);
        }

        public static void Cue(string id)
        {
            if (!Active || !Active.settings || !GameOptions.Sound)
            {
                return;
            }

            AudioEntry entry = Active.settings.Sound(id);
            // An id with no entry or no clip plays nothing.
            if (entry == null || !entry.clip)
            {
                return;
            }

            // Only one click plays per frame, so several click cues in the same frame make a
            // single sound.
            if (id == "click")
            {
                if (Active.lastClickFrame == Time.frameCount)
                {
                    return;
                }
                Active.lastClickFrame = Time.frameCount;
            }

            // Volume is the global sound volume times the entry's volume, each clamped to 0 to 1.
            Active.sound.PlayOneShot(entry.clip,
                Mathf.Clamp01(Active.settings.soundVolume) * Mathf.Clamp01(entry.volume));
        }

        public static void PlaySound(AudioClip clip)
        {
            if (Active && Active.sound && clip && GameOptions.Sound)
            {
                // Unlike Cue, this volume is not clamped and no per-clip volume applies.
                Active.sound.PlayOneShot(clip, Active.settings ? Active.settings.soundVolume : 1);
            }
        }

        private static void Click()
        {
            Cue("click");
        }

        private void BindButtons()
        {
            // Destroyed buttons are removed first, so the set does not keep growing across scenes.
            buttons.RemoveWhere(b => !b);
            // Inactive buttons are included, so hidden panels already have the click cue when they
            // are shown.
            foreach (Button button in Object.FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (buttons.Add(button))
                {
                    button.onClick.AddListener(Click);
                }
            }
        }

        private static void Ensure()
        {
            if (Active)
            {
                return;
            }

            GameObject prefab = Resources.Load<GameObject>("Audio/GameAudio");
            if (prefab)
            {
                Object.Instantiate(prefab);
            }
            else
            {
                new GameObject("GameAudio").AddComponent<GameAudio>();
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            // Runs at subsystem registration to clear the static instance, so it does not carry
            // over from an earlier play session when domain reload is off.
            Active = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Bootstrap()
        {
            // Runs before the first scene loads, so the manager exists before any scene code calls
            // Theme or Cue.
            Ensure();
        }
    }
}
