/*
 * Lays out one world's level map on a horizontally panned UI. Show computes each level's position
 * and sizes the pan content, terrain and route to fit the last level. It then places decorations,
 * level nodes, the rabbit at the current stop, and every world's thumbnail and gold count.
 * pan.RefreshLayout runs last so it sees the new width and positions. Update fades the sky stars
 * each frame, separately from Show.
 */
using UnityEngine;
using UnityEngine.UI;
namespace MissionMoon
{
public sealed class WorldMapView : MonoBehaviour
{
    public MapTerrainGraphic terrain;
    public MapRouteGraphic route;
    public MapRabbitIdle rabbit;
    public MapNodeView[] nodes = new MapNodeView[0];
    public Image[] thumbnails = new Image[0];
    public Text[] goldCounts = new Text[0];
    public Image[] skyStars = new Image[0];
    public Image[] decorations = new Image[0];
    public Image earth;
    public MapPan pan;
    public int VisibleLevelCount { get; private set; }
    /// <summary>
    /// Takes the world's stored position if it has one for this index; otherwise x steps 270 from
    /// 150 and y cycles through ten heights, so index 11 gives (3120, -495).
    /// </summary>
    public static Vector2 Position(WorldData world, int index)
    {
        if (world.levelPositions != null && index < world.levelPositions.Length) return world.levelPositions[index];

        var lines = new[] { -335f, -495f, -585f, -465f, -490f, -350f, -540f, -460f, -320f, -520f };
        return new Vector2(150 + index * 270, lines[index % lines.Length]);
    }
    /// <summary>
    /// Counts levels whose star flags equal exactly 3; a missing catalog or level array gives 0,
    /// and null levels are skipped.
    /// </summary>
    public static int GoldCount(LevelCatalog catalog)
    {
        int result = 0;

        if (catalog && catalog.levels != null)
            foreach (var l in catalog.levels)
                if (l && GameSaveStore.StarFlags(l.levelId) == 3) result++;

        return result;
    }
    public void Show(LunarContent content, int worldIndex, int selected, bool panelOpen)
    {
        WorldData world = content.worlds[worldIndex];
        LevelCatalog levels = world.levels;
        int count = levels.levels.Length;
        VisibleLevelCount = count;

        // Show carries on after this error; levels past the node array still get route points but
        // no node view.
        if (count > nodes.Length)
            Debug.LogError("На карте не хватает сохранённых площадок. Обновите интерфейс через Лунный Заяц/Интерфейс/Собрать карту миров.");

        // Stop is a 1-based level number, compared with i + 1 below.
        int stop = WorldMapProgress.Stop(world);
        Vector2[] positions = new Vector2[count];
        bool[] completed = new bool[count];

        for (int i = 0; i < count; i++)
        {
            positions[i] = Position(world, i);
            completed[i] = levels.IsCompleted(i + 1);
        }

        // Width is the last level's x plus 150, never below pan.fullWidth; twelve levels at
        // default positions give 3120 + 150 = 3270.
        float width = Mathf.Max(pan.fullWidth, count == 0 ? pan.fullWidth : positions[count - 1].x + 150f);
        pan.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        terrain.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        route.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        // The first level's brush appearance styles the earth, the terrain tint and the pads; it
        // is null if level 1 is missing or its brush is not a GroundSpriteTile.
        GroundSpriteTile firstBrush = levels.Get(1) ? levels.Get(1).groundBrush as GroundSpriteTile : null;
        var shared = firstBrush ? firstBrush.appearance : null;

        if (earth && shared)
        {
            RectTransform earthTransform = earth.rectTransform;
            Vector2 normalized = shared.earthPosition;
            earthTransform.anchorMax = earthTransform.anchorMin = new Vector2(0, 1);
            earthTransform.pivot = new Vector2(0.5f, 0.5f);
            Rect panel = ((RectTransform)earthTransform.parent).rect;
            // earthPosition runs from -1 to 1 on both axes, measured from the top-left anchor with
            // y = 1 at the top, so (0, 0) lands at the panel centre.
            earthTransform.anchoredPosition = new Vector2((normalized.x + 1f) * panel.width * 0.5f,
                                                          -(1f - normalized.y) * panel.height * 0.5f);
        }

        for (int i = 0; i < decorations.Length; i++)
        {
            if (!decorations[i]) continue;

            MapDecoration decoration = i < world.mapDecorations.Length ? world.mapDecorations[i] : null;
            // A slot shows only when it has a decoration with a sprite and an x inside [0, width);
            // unused slots are hidden.
            bool visible = decoration != null && decoration.sprite && decoration.position.x >= 0f && decoration.position.x < width;
            decorations[i].gameObject.SetActive(visible);

            if (visible)
            {
                decorations[i].sprite = decoration.sprite;
                decorations[i].color = Color.white;
                decorations[i].rectTransform.anchoredPosition = decoration.position;
                decorations[i].rectTransform.sizeDelta = decoration.size;
            }
        }

        terrain.material = null;
        terrain.SetTerrain(world.mapTerrain, shared ? shared.landscapeTint : world.mapTint);
        route.Show(positions, completed);
        pan.nodePositions = positions;

        for (int i = 0; i < nodes.Length; i++)
        {
            bool shown = i < count && levels.Get(i + 1);
            nodes[i].gameObject.SetActive(shown);

            if (shown)
            {
                ((RectTransform)nodes[i].transform).anchoredPosition = positions[i];
                if (shared && shared.mapPad) nodes[i].pad.sprite = shared.mapPad;
                nodes[i].pad.material = null;
                nodes[i].Show(worldIndex, i + 1, levels.IsUnlocked(i + 1), levels.Flags(i + 1), i + 1 == stop, panelOpen && i + 1 == selected);
            }
        }

        if (count > 0)
        {
            RectTransform rabbitTransform = (RectTransform)rabbit.transform;
            // Clamping lets a stop of 0, or one past the end, still pick a real node; stop 1 at
            // default positions gives (32, -347). The x is then raised so the rabbit stays inside
            // the left edge.
            Vector2 rabbitPosition = positions[Mathf.Clamp(stop - 1, 0, count - 1)] + new Vector2(-118f, -12f);
            rabbitPosition.x = Mathf.Max(rabbitPosition.x, rabbitTransform.rect.width * 0.5f + 10f);
            rabbitTransform.anchoredPosition = rabbitPosition;
        }

        for (int i = 0; i < content.worlds.Length && i < thumbnails.Length; i++)
        {
            if (!content.worlds[i]) continue;

            thumbnails[i].sprite = content.worlds[i].mapThumbnail;
            LevelData firstLevel = content.worlds[i].levels.Get(1);
            GroundSpriteTile first = firstLevel ? firstLevel.groundBrush as GroundSpriteTile : null;
            thumbnails[i].material = null;
            thumbnails[i].color = first && first.appearance ? first.appearance.landscapeTint : Color.white;
            goldCounts[i].text = GoldCount(content.worlds[i].levels) + "/" + content.worlds[i].levels.levels.Length;
        }

        pan.RefreshLayout();
    }
    void Update()
    {
        for (int i = 0; i < skyStars.Length; i++)
            if (skyStars[i])
            {
                Color c = skyStars[i].color;
                // Every twelfth star (0, 12, 24...) peaks at 0.8 alpha and the rest at 0.45;
                // unscaled time keeps them twinkling while Time.timeScale is 0.
                c.a = (i % 12 == 0 ? 0.8f : 0.45f) * LunarSpace.Twinkle(Time.unscaledTime, i, 0.10f, 0.10f);
                skyStars[i].color = c;
            }
    }
}
}
