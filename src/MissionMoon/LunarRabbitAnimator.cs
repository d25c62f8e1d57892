/*
 * Reads the motor's rabbit model each frame and turns it into Animator parameters and triggers:
 * run tempo, a speed value with hysteresis, grounded and vertical speed, an optional
 * horizontal-flight flag, and Jump or Respawn triggers. Triggers fire when the model's jump count
 * or the motor's respawn version differs from the last value seen. ResetToIdle records the current
 * counters so the next Update fires neither trigger. Update does nothing until motor, model,
 * animator and controller all exist. It freezes the animator at speed 0 whenever the session
 * cannot play, and OnDisable puts the speed back to 1.
 */
using UnityEngine;
using MissionMoon.Core;

namespace MissionMoon
{
    /// <summary>Translates immutable simulation events and state into Animator calls.</summary>
    [DefaultExecutionOrder(-25)]
    public sealed class LunarRabbitAnimator : MonoBehaviour
    {
        public LunarRabbitMotor motor;
        public Animator animator;
        [Header("Поза горизонтального полёта")]
        [Min(0)] public float glideMinimumSpeed = 0.6f;
        /// <summary>
        /// Entering the glide pose needs a flatter path than staying in it, because the enter ratio
        /// is below the exit ratio; at |vx| = 2 the glide starts once |vy| &lt;= 0.56 and ends only
        /// when |vy| &gt; 0.9.
        /// </summary>
        [Range(0.05f, 1)] public float glideEnterRatio = 0.28f;
        [Range(0.05f, 1)] public float glideExitRatio = 0.45f;
        /// <summary>
        /// These are compared against the model's jump count and the motor's respawn version to
        /// detect new events; -1 means nothing has been seen yet.
        /// </summary>
        int lastJump = -1, lastRespawn = -1;
        /// <summary>
        /// moving keeps the speed hysteresis between frames; supportsHorizontalFlight is cached for
        /// the current controller.
        /// </summary>
        bool moving, horizontalFlight, supportsHorizontalFlight;
        RuntimeAnimatorController knownController;
        RabbitBreathing breathing;
        static readonly int HorizontalFlight = Animator.StringToHash("HorizontalFlight"),
            Speed = Animator.StringToHash("Speed"), RunTempo = Animator.StringToHash("RunTempo"), RunName = Animator.StringToHash("Run"), Grounded = Animator.StringToHash("Grounded");
        static readonly int VerticalSpeed = Animator.StringToHash("VerticalSpeed"), Jump = Animator.StringToHash("Jump"), Respawn = Animator.StringToHash("Respawn"),
            Idle = Animator.StringToHash("Base Layer.Idle");
        public bool SettlingAtSpawn { get; private set; }

        void OnEnable()
        {
            // After re-enabling, the first Update treats any respawn version other than -1 as new
            // and fires Respawn, unless ResetToIdle runs first.
            lastJump = lastRespawn = -1;
            moving = false;
            SettlingAtSpawn = false;
            if (motor && motor.bodyRenderer)
            {
                breathing = RabbitBreathing.Bind(motor.bodyRenderer, animator);
                if (breathing) breathing.enabled = true;
            }
        }

        /// <summary>Restore the default pose with the start of the round without firing jump/respawn effects.</summary>
        public void ResetToIdle()
        {
            if (!motor || motor.Model == null || !animator || !animator.runtimeAnimatorController) return;
            var rabbit = motor.Model;
            // Taking the counters now keeps the next Update from firing Jump or Respawn for events
            // that happened before the reset.
            lastJump = rabbit.JumpCount;
            lastRespawn = motor.RespawnVersion;
            moving = horizontalFlight = false;
            var tuning = rabbit.Tuning;
            // Casts the rabbit's shape 0.08 units straight down to find ground just below the
            // spawn point.
            var beneath = tuning.FlatFeet
                ? GridSweep.CastFlat(rabbit.Grid, rabbit.Position, new V2(0, -0.08f), tuning.Radius + tuning.Skin, tuning.SideWallPadding)
                : GridSweep.Cast(rabbit.Grid, rabbit.Position, new V2(0, -0.08f), tuning.Radius + tuning.Skin);
            // True only when the rabbit is airborne but a nearly horizontal surface (normal Y
            // above 0.999) lies within that short cast; Update then reports Grounded so the idle
            // pose holds.
            SettlingAtSpawn = !rabbit.Grounded && beneath.Found && beneath.Normal.Y > 0.999f;
            animator.ResetTrigger(Jump);
            animator.ResetTrigger(Respawn);
            animator.SetFloat(Speed, 0);
            animator.SetFloat(VerticalSpeed, 0);
            animator.SetFloat(RunTempo, 1);
            animator.SetBool(Grounded, true);
            // The controller's parameters are checked first so the bool is set only when it
            // exists.
            foreach (var parameter in animator.parameters)
                if (parameter.nameHash == HorizontalFlight) animator.SetBool(HorizontalFlight, false);
            if (animator.HasState(0, Idle))
            {
                // Update(0) applies the restarted Idle pose at once instead of waiting for the
                // next animator tick.
                animator.Play(Idle, 0, 0);
                animator.Update(0);
            }
            if (breathing) breathing.SetPhase(0);
        }

        void Update()
        {
            if (!motor || motor.Model == null || !animator || !animator.runtimeAnimatorController) return;
            var rabbit = motor.Model;
            if (SettlingAtSpawn)
            {
                // End the spawn pose once the rabbit lands, jumps, moves sideways or starts falling.
                bool stillSettling = !rabbit.Grounded && rabbit.JumpCount == lastJump && Mathf.Abs(rabbit.Velocity.X) <= 0.05f && rabbit.Velocity.Y >= -0.3f;
                if (!stillSettling) SettlingAtSpawn = false;
            }
            // Parameters are re-scanned only when the controller asset changes.
            if (knownController != animator.runtimeAnimatorController)
            {
                knownController = animator.runtimeAnimatorController;
                supportsHorizontalFlight = false;
                foreach (var parameter in animator.parameters) if (parameter.nameHash == HorizontalFlight) supportsHorizontalFlight = true;
            }
            if (lastRespawn != motor.RespawnVersion)
            {
                // lastJump is synced here, so a respawn frame fires only Respawn and never a stale
                // Jump.
                lastRespawn = motor.RespawnVersion; lastJump = rabbit.JumpCount; moving = false;
                animator.ResetTrigger(Jump); animator.SetTrigger(Respawn);
            }
            bool playing = motor.session && motor.session.CanPlay;
            var movement = motor.level ? motor.level.movement : null;
            // Uses the level's ground or air animation speed, 1 without movement settings, and 0
            // while play is blocked.
            animator.speed = playing ? (movement ? (rabbit.Grounded ? movement.groundAnimationSpeed : movement.airAnimationSpeed) : 1) : 0;
            if (!playing) return;
            // At |vx| = 3 and movement speed 4 this gives 0.75; the 0.1 floor guards against
            // dividing by zero.
            float speedRatio = movement ? Mathf.Abs(rabbit.Velocity.X) / Mathf.Max(0.1f, movement.speed) : 1;
            // The ratio is clamped between runMinimumTempo (itself held in 0.5–1) and 1.3, so with
            // rate 1, ratio 0.75 and minimum 0.8 the tempo is 0.8.
            float tempo = movement && movement.lunarRun ? movement.runAnimationRate * Mathf.Clamp(speedRatio, Mathf.Clamp(movement.runMinimumTempo, 0.5f, 1), 1.3f) : 1;
            if (movement && movement.lunarRun && movement.moonGait && rabbit.Grounded)
            {
                var state = animator.GetCurrentAnimatorStateInfo(0);
                // Phase is the Run clip's progress plus the offset, wrapped into 0–1; in any other
                // state it is 0.
                float phase = state.shortNameHash == RunName ? Mathf.Repeat(state.normalizedTime + movement.runPhaseOffset, 1) : 0;
                tempo = Mathf.Max(0.5f, tempo * movement.EvaluateMoonTempo(phase));
            }
            animator.SetFloat(RunTempo, tempo);
            float horizontal = Mathf.Abs(rabbit.Velocity.X);
            // Movement starts at |vx| >= 0.08 and stops at |vx| <= 0.05; between the two the
            // previous state is kept, so the speed does not flicker around one threshold.
            if (moving)
            {
                if (horizontal <= 0.05f) moving = false;
            }
            else if (horizontal >= 0.08f) moving = true;
            animator.SetFloat(Speed, moving ? Mathf.Max(0.06f, horizontal) : 0);
            animator.SetBool(Grounded, rabbit.Grounded || SettlingAtSpawn);
            animator.SetFloat(VerticalSpeed, rabbit.Velocity.Y);
            if (supportsHorizontalFlight)
            {
                float vertical = Mathf.Abs(rabbit.Velocity.Y);
                // The current horizontalFlight value decides which ratio applies, which gives the
                // glide its hysteresis.
                horizontalFlight = !rabbit.Grounded && horizontal > glideMinimumSpeed
                    && vertical <= horizontal * (horizontalFlight ? glideExitRatio : glideEnterRatio);
                animator.SetBool(HorizontalFlight, horizontalFlight);
            }
            if (lastJump != rabbit.JumpCount)
            {
                lastJump = rabbit.JumpCount; animator.ResetTrigger(Respawn); animator.SetTrigger(Jump);
            }
        }

        void OnDisable() { if (animator) animator.speed = 1; if (breathing) breathing.enabled = false; }
    }
}
