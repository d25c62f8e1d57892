/*
 * Makes a sprite or UI image breathe by scaling its height along a sine wave around the scale it
 * had when enabled, and puts that scale back when disabled. Bind reuses or adds the single
 * component and picks the clock that drives it. A sprite bound with an Animator breathes only
 * while that Animator is in its Idle state and snaps back to rest otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>The rabbit's idle breathing: a slow, slight vertical stretch of its body while it stands still.</summary>
    [DisallowMultipleComponent]
    public sealed class RabbitBreathing : MonoBehaviour
    {
        /// <summary>
        /// One breath takes 2.4 seconds and changes the height by up to 2.5%, so a rest height of 1
        /// swings between 0.975 and 1.025.
        /// </summary>
        const float Period = 2.4f, Depth = 0.025f;
        static readonly int IdleState = Animator.StringToHash("Idle");
        Animator animator;
        bool scaledTime;
        float phase;
        /// <summary>
        /// Captured in OnEnable, so any scale set from elsewhere while the component is enabled is
        /// overwritten by Apply.
        /// </summary>
        Vector3 restScale;

        public static RabbitBreathing Bind(SpriteRenderer body, Animator animator)
        {
            var breathing = Attach(body.gameObject);
            breathing.animator = animator;
            breathing.scaledTime = true;
            return breathing;
        }

        public static RabbitBreathing Bind(Image image, bool scaledTime)
        {
            var breathing = Attach(image.gameObject);
            breathing.scaledTime = scaledTime;
            return breathing;
        }

        static RabbitBreathing Attach(GameObject target)
        {
            var breathing = target.GetComponent<RabbitBreathing>();
            return breathing ? breathing : target.AddComponent<RabbitBreathing>();
        }

        /// <summary>Sets where in the breath the body is: 0 is the start of an inhale.</summary>
        public void SetPhase(float value)
        {
            phase = Mathf.Repeat(value, 1);
            Apply();
        }

        void OnEnable() { restScale = transform.localScale; }

        void OnDisable() { transform.localScale = restScale; }

        void Update()
        {
            // With no Animator, or an Animator without a controller, the body counts as idle and
            // keeps breathing.
            bool idle = !animator || !animator.runtimeAnimatorController || animator.GetCurrentAnimatorStateInfo(0).shortNameHash == IdleState;
            if (!idle) { phase = 0; transform.localScale = restScale; return; }
            phase = Mathf.Repeat(phase + (scaledTime ? Time.deltaTime : Time.unscaledDeltaTime) / Period, 1);
            Apply();
        }

        void Apply()
        {
            transform.localScale = new Vector3(restScale.x, restScale.y * (1 + Depth * Mathf.Sin(phase * 2 * Mathf.PI)), restScale.z);
        }
    }
}
