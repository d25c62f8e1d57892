/*
 * Flashes a sprite as a brief electric burst once per interval. Each burst lights the sprite for
 * burstSeconds with a short dark gap in the middle, flips it vertically in its second half and
 * jitters its height. A phase offset from the object's position gives arcs at different spots
 * different timing.
 */
using UnityEngine;

namespace MissionMoon
{
    [DisallowMultipleComponent]
    public sealed class LunarElectricalArc : MonoBehaviour
    {
        [Min(0.2f)] public float interval = 2.8f;
        [Range(0.04f, 0.5f)] public float burstSeconds = 0.18f;
        [Range(0, 1)] public float brightness = 0.78f;
        public SpriteRenderer arc;
        Vector3 restScale;
        float phase;

        void Awake()
        {
            if (!arc) return;
            restScale = arc.transform.localScale;
            // The offset is computed once from the starting position and wrapped into the
            // interval.
            phase = Mathf.Repeat(transform.position.x * 0.731f + transform.position.y * 0.417f, interval);
            arc.enabled = false;
        }

        void Update()
        {
            if (!arc || interval <= 0) return;
            float time = Mathf.Repeat(Time.time + phase, interval);
            // With burstSeconds 0.18, the arc is lit for 0–0.0684 and 0.1044–0.18 s of each cycle.
            bool lit = time < burstSeconds && (time <= burstSeconds * 0.38f || time >= burstSeconds * 0.58f);
            arc.enabled = lit;
            if (!lit) return;
            arc.flipY = time > burstSeconds * 0.5f;
            // The height varies from 0.64 to 1.0 times the rest height.
            arc.transform.localScale = new Vector3(restScale.x, restScale.y * (0.82f + 0.18f * Mathf.Sin(time * 137)), restScale.z);
            arc.color = new Color(1, 1, 1, brightness);
        }

        void OnDisable()
        {
            // The sprite is hidden when the component is disabled, so it does not stay visible
            // mid-burst.
            if (arc) arc.enabled = false;
        }
    }
}
