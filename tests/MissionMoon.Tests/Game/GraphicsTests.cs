using System;
using System.Collections.Generic;
using System.Linq;
using MissionMoon.Core;
using MissionMoon.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MissionMoon.Tests.Game {
   /// <summary>The game's procedural UI graphics, each on a UI object of a given size under a Canvas, as the scenes hold them.</summary>
   [Collection("Game")]
   public class GraphicsTests {
      /// <summary>
      /// Counts each graphic type made, so the last check can require every concrete graphic in the
      /// game assembly to have been exercised.
      /// </summary>
      static readonly Dictionary<Type, int> Made = new Dictionary<Type, int>();

      static T Make<T>(Transform canvas, float width, float height, Action<T> setup = null) where T : MaskableGraphic {
         var graphic = Build.Ui<T>(typeof(T).Name, canvas, width, height);
         setup?.Invoke(graphic);
         Made[typeof(T)] = Made.TryGetValue(typeof(T), out int count) ? count + 1 : 1;
         return graphic;
      }

      /// <summary>Rebuilds the dirty graphics and checks that the graphic's mesh is well formed: triangles of its own vertices.</summary>
      static VertexHelper Mesh(Graphic graphic) {
         // Forces the rebuild so LastMesh reflects any setup made since the last one.
         Canvas.ForceUpdateCanvases();
         VertexHelper mesh = graphic.LastMesh;
         string name = graphic.GetType().Name;
         Assert.True(mesh != null, name + " built no mesh");
         // A triangle list needs a non-empty index count divisible by 3.
         Assert.True(mesh.Indices.Count > 0 && mesh.Indices.Count % 3 == 0, name + ": " + mesh.Indices.Count + " indices");
         Assert.True(mesh.Indices.All(i => i >= 0 && i < mesh.Positions.Count), name + ": an index outside its " + mesh.Positions.Count + " vertices");
         Assert.True(mesh.Positions.All(p => float.IsFinite(p.x) && float.IsFinite(p.y)), name + ": a vertex that is not a number");
         return mesh;
      }

      static int Triangles(Graphic graphic) => Mesh(graphic).Indices.Count / 3;

      /// <summary>
      /// Skipping the first vertices measures only what was drawn after them, such as the result
      /// bar's fill after its track.
      /// </summary>
      static Rect Bounds(VertexHelper mesh, int first = 0) {
         var points = mesh.Positions.Skip(first).ToList();
         return Box(points.Min(p => p.x), points.Min(p => p.y), points.Max(p => p.x), points.Max(p => p.y));
      }

      static Rect Box(float xMin, float yMin, float xMax, float yMax) => new Rect(xMin, yMin, xMax - xMin, yMax - yMin);

      static float Length(Vector3 p) => Mathf.Sqrt(p.x * p.x + p.y * p.y);

      /// <summary>
      /// Each edge must match within 0.01.
      /// </summary>
      static void Near(Rect expected, Rect actual) =>
         Assert.True(Mathf.Abs(expected.xMin - actual.xMin) < .01f && Mathf.Abs(expected.yMin - actual.yMin) < .01f &&
            Mathf.Abs(expected.xMax - actual.xMax) < .01f && Mathf.Abs(expected.yMax - actual.yMax) < .01f, "expected " + expected + ", drawn " + actual);

      static void Within(Rect outer, Rect inner, string name) =>
         Assert.True(inner.xMin >= outer.xMin - .01f && inner.yMin >= outer.yMin - .01f && inner.xMax <= outer.xMax + .01f && inner.yMax <= outer.yMax + .01f,
            name + ": " + inner + " is not within " + outer);

      [Fact]
      public void ProceduralGraphics_BuildWellFormedMeshesThatFollowTheirInputs() {
         Play.Start();
         Made.Clear();
         Transform canvas = Build.Canvas("Canvas").transform;

         // Graphics without inputs: a well-formed mesh is what they promise.
         Mesh(Make<BoundaryTintGraphic>(canvas, 400, 60));
         Mesh(Make<CloseGlyphGraphic>(canvas, 48, 48));
         Mesh(Make<DialogueContinueIndicator>(canvas, 28, 18));
         Mesh(Make<ExitDoorGraphic>(canvas, 44, 44));
         Mesh(Make<InsetPanelGraphic>(canvas, 600, 400));
         Mesh(Make<JourneyButtonGraphic>(canvas, 420, 110));
         Mesh(Make<MapLockGraphic>(canvas, 24, 24));
         Mesh(Make<MapSelectionRim>(canvas, 120, 90));
         Mesh(Make<SoftContactShadowGraphic>(canvas, 200, 40));

         // Switches between two drawings.
         Assert.Equal(1, Triangles(Make<HomeMenuIconGraphic>(canvas, 80, 80)));
         Assert.True(Triangles(Make<HomeMenuIconGraphic>(canvas, 80, 80, g => g.film = true)) > 1);
         Assert.True(Triangles(Make<HudPlateGraphic>(canvas, 360, 88, g => g.showAccent = true)) >
            Triangles(Make<HudPlateGraphic>(canvas, 360, 88)));
         // The plain disc has a vertex at its centre; the ring variant leaves the middle open, no
         // vertex within 40.
         Assert.Contains(Mesh(Make<MapDiscGraphic>(canvas, 96, 96)).Positions, p => Length(p) < .01f);
         Assert.DoesNotContain(Mesh(Make<MapDiscGraphic>(canvas, 96, 96, g => g.ring = true)).Positions, p => Length(p) < 40);

         // The status panel reaches under the minimap by its underlap.
         Assert.Equal(-260 - 40, Bounds(Mesh(Make<HudStatusPanelGraphic>(canvas, 520, 120, g => g.underlap = 40))).xMin, 3);
         // The map button's outline rounds its corners by its corner radius.
         Assert.Equal(210 - 40, Make<JourneyButtonGraphic>(canvas, 420, 110, g => g.cornerRadius = 40).Outline[0].x, 3);

         // Every button style stays inside its rect; the action style has one soft rim where the others have a frame.
         var buttons = new[] { Make<SoftButtonGraphic>(canvas, 320, 96), Make<SoftButtonGraphic>(canvas, 320, 96, g => g.lilac = true),
            Make<SoftButtonGraphic>(canvas, 320, 96, g => g.actionStyle = true) };
         foreach (var button in buttons) Within(button.rectTransform.rect, Bounds(Mesh(button)), "SoftButtonGraphic");
         // The single soft rim needs fewer triangles than the framed styles.
         Assert.True(Triangles(buttons[2]) < Triangles(buttons[0]));

         // The result bar's fill covers its value's share of the inner track (2 px inside), clamped to the whole.
         var bar = Make<ResultBarGraphic>(canvas, 300, 24);
         bar.SetValue(0);
         int track = Mesh(bar).Positions.Count;
         // The fill has as many vertices as the track, so the mesh holds twice the track's count.
         Func<float, Rect> fill = value => { bar.SetValue(value); var mesh = Mesh(bar); Assert.Equal(2 * track, mesh.Positions.Count);
            return Bounds(mesh, track); };
         // 300 × 24 less 2 px a side gives a track from -148 to 148 and -10 to 10; a quarter ends
         // at -148 + 74 = -74, and a value of 3 clamps to the whole track.
         Near(Box(-148, -10, -148 + 296 * .25f, 10), fill(.25f));
         Near(Box(-148, -10, 148, 10), fill(3));

         // The route: pending legs are plain line quads; completed legs add a glow and footprints, the same for each;
         // a leg without a flag is pending.
         var route = Make<MapRouteGraphic>(canvas, 800, 600);
         var nodes = new[] { new Vector2(-300, -100), new Vector2(0, 50), new Vector2(300, -50) };
         Func<bool[], int> legs = done => { route.Show(nodes, done); return Triangles(route); };
         int pending = legs(new[] { false, false });
         // Pending legs are quads: 4 vertices and 2 triangles each, so twice as many vertices as
         // triangles.
         Assert.Equal(2 * pending, Mesh(route).Positions.Count);
         int one = legs(new[] { true, false }), both = legs(new[] { true, true });
         Assert.True(one > pending);
         // Each completed leg adds the same number of triangles.
         Assert.Equal(one - pending, both - one);
         // A leg with no flag draws as pending.
         Assert.Equal(one, legs(new[] { true }));
         foreach (var node in nodes) Assert.Contains(Mesh(route).Positions, p => Length(p - (Vector3)node) < 2);

         // Map strokes draw only the configured run of lines, as projected.
         var lines = Enumerable.Range(0, 5).Select(i => new MapSegment(new V2(i, 0), new V2(i, 1))).ToList();
         var frame = new MapProjection(new V2(2, .5f), 20, 0);
         var stroke = Make<MapStrokeGraphic>(canvas, 200, 200);
         stroke.Configure(lines, frame, 3, 1, 3);
         Near(Box(-21.5f, -10, 21.5f, 10), Bounds(Mesh(stroke)));
         Assert.Equal(6, Triangles(stroke));
         // A run starting at 3 with room for 10 stops at the list's end: two lines, 4 triangles.
         stroke.Configure(lines, frame, 3, 3, 10);
         Assert.Equal(4, Triangles(stroke));

         // The terrain covers the rect in sections of its section width, the last one cut.
         var terrain = Make<MapTerrainGraphic>(canvas, 6000, 1000, g => g.SetTerrain(new Texture2D(512, 256), Color.white));
         Near(terrain.rectTransform.rect, Bounds(Mesh(terrain)));
         // Three sections of two triangles each.
         Assert.Equal(3 * 2, Triangles(terrain));

         // The level preview fits the whole level, centred, into its rect less a 16 px margin (here a rect whose pivot is its corner).
         var preview = Make<LevelPreviewGraphic>(canvas, 480, 300, g => g.rectTransform.pivot = Vector2.zero);
         preview.Show(LunarContent.Load().worlds[0].levels.Get(1));
         Rect drawn = Bounds(Mesh(preview));
         Within(preview.rectTransform.rect, drawn, "LevelPreviewGraphic");
         // 480 less a 16 px margin on each side leaves 448; with the pivot at the corner the
         // centre is (240, 150).
         Assert.True(Mathf.Abs(drawn.center.x - 240) < 3 && Mathf.Abs(drawn.center.y - 150) < 3 && drawn.width > .9f * 448,
            "the preview is not fitted to its rect: " + drawn.xMin + " " + drawn.yMin + " " + drawn.xMax + " " + drawn.yMax);

         // A star badge: an outline until earned, then the tier's award art on a square, or a filled star without art.
         var star = Make<StarBadgeGraphic>(canvas, 80, 64, g => g.tier = 2);
         Assert.DoesNotContain(Mesh(star).Positions, p => Length(p) < 8);
         Assert.Same(Texture2D.whiteTexture, star.mainTexture);
         star.SetEarned(true);
         // Earned with art: one 64 × 64 quad centred on the pivot, its height taken from the 64 px
         // rect.
         Near(Box(-32, -32, 32, 32), Bounds(Mesh(star)));
         Assert.Equal(4, Mesh(star).Positions.Count);
         Assert.Same(StarBadgeGraphic.Artwork(2).texture, star.mainTexture);
         // Without the registered art, the earned star is drawn filled, through its centre.
         Host.ClearRegistrations();
         star.SetVerticesDirty();
         Assert.Contains(Mesh(star).Positions, p => Length(p) < .01f);

         var graphics = typeof(GameSession).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(MaskableGraphic)) && !t.IsAbstract);
         Assert.Equal(graphics.Select(t => t.FullName).OrderBy(n => n), Made.Keys.Select(t => t.FullName).OrderBy(n => n));
         // Twenty concrete graphics are drawn above.
         Assert.Equal(20, Made.Count);
      }

   }
}
