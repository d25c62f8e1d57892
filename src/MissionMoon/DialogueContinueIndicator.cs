/*
 * Draws a triangle pointing down, from the two top corners to the bottom centre. It bobs up and
 * down on a sine wave around the position it had when enabled, and uses unscaled time so it keeps
 * moving while timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>Мягкая стрелка перехода к следующей реплике.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class DialogueContinueIndicator : MaskableGraphic
    {
        [Min(0)] public float amplitude = 3;
        [Min(0)] public float speed = 2.4f;
        private Vector2 origin;
        private float time;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The position stored here is the rest point; OnDisable puts it back so repeated
            // enable cycles do not drift.
            origin = rectTransform.anchoredPosition;
            time = 0;
        }

        protected override void OnDisable()
        {
            rectTransform.anchoredPosition = origin;
            base.OnDisable();
        }

        private void Update()
        {
            time += Time.unscaledDeltaTime;
            // The offset swings between -amplitude and +amplitude; at speed 2.4 one cycle takes
            // about 2.6 seconds.
            rectTransform.anchoredPosition = origin + Vector2.up * Mathf.Sin(time * speed) * amplitude;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            vh.AddVert(new Vector2(r.xMin, r.yMax), color, Vector2.zero);
            vh.AddVert(new Vector2(r.xMax, r.yMax), color, Vector2.zero);
            vh.AddVert(new Vector2(r.center.x, r.yMin), color, Vector2.zero);
            vh.AddTriangle(0, 1, 2);
        }
    }
}
