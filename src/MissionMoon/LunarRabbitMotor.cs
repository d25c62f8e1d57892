/*
 * Drives the player rabbit. A fixed-step loop advances a RabbitPhysics model on the level's
 * SolidGrid and checks hazards, pickups, exits and kill bounds through Physics2D overlaps, and
 * LateUpdate interpolates the transform and animates tilt, run hops, squash and damage flashes on
 * a separate visual root. Initialize must run first, because it builds the model, records the
 * visual root's base scale, position and colours, and performs the first respawn. Respawn,
 * SaveCheckpoint and the safe-ground tracking share the checkpoint state, and every game outcome
 * is reported through GameSession.
 */
using UnityEngine;
using System.Collections.Generic;
using MissionMoon.Core;

namespace MissionMoon
{
    /// <summary>
    /// Runs before scripts with the default order of 0, so their FixedUpdate and LateUpdate see the
    /// rabbit's updated position in the same frame.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public sealed class LunarRabbitMotor : MonoBehaviour
    {
        public GameLevel level;
        public GameSession session;
        public PlayerInputController input;
        public Transform visualRoot;
        public SpriteRenderer bodyRenderer;
        [Tooltip("Диаметр в игровых единицах внутри рисунка тела 256×256; PPU 256.")]
        public float visualDiameterAtScaleOne = 0.875f;
        /// <summary>
        /// Hashed once so GroundRunVisual can compare the current state's short name hash without
        /// string work every frame.
        /// </summary>
        static readonly int RunState = Animator.StringToHash("Run");
        public RabbitPhysics Model { get; private set; }
        /// <summary>
        /// Incremented on every respawn, giving other code a counter for noticing that a teleport
        /// happened.
        /// </summary>
        public int RespawnVersion { get; private set; }

        /// <summary>
        /// lastSafeGround is the latest grounded position that passed IsSafeGround; SaveCheckpoint
        /// copies it into checkpoint.
        /// </summary>
        V2 checkpoint; V2 lastSafeGround; bool hasSafeGround;
        /// <summary>
        /// Logical world positions after the last two fixed steps; LateUpdate interpolates between
        /// them.
        /// </summary>
        Vector2 previous, current;
        ContactFilter2D filter; readonly List<Collider2D> checkpointHits = new(16);
        readonly List<Collider2D> overlaps = new(32);
        float visualTilt, visualTiltVelocity, damageFlash;
        Vector3 visualScale, visualBasePosition;
        Animator visualAnimator;
        LunarRabbitAnimator visualPresentation;
        float runWeight, runWeightVelocity, runPhase, runLift, runCompression;
        SpriteRenderer[] visualParts;
        Color[] visualColors;

        /// <summary>
        /// Converts the model's core-space position to world space, and falls back to the transform
        /// before Initialize or without a level.
        /// </summary>
        public Vector2 LogicalPosition => Model != null && level ? level.ToWorld(Model.Position) : (Vector2)transform.position;
        public bool HasCheckpoint { get; private set; }
        public Vector2 CheckpointPosition => level ? level.ToWorld(checkpoint) : Vector2.zero;

        public void Initialize(SolidGrid grid)
        {
            Model = new RabbitPhysics(grid, level.movement.MakeTuning());
            // Спрайт кролика с выбранным отступом имеет диаметр 0,875.
            if (visualRoot) visualRoot.localScale = Vector3.one * (2f * Model.Tuning.Radius / Mathf.Max(0.01f, visualDiameterAtScaleOne));
            // Scale and position are captured after sizing, so Respawn restores them and
            // LateUpdate offsets from them.
            visualScale = visualRoot ? visualRoot.localScale : Vector3.one;
            visualBasePosition = visualRoot ? visualRoot.localPosition : Vector3.zero;
            visualAnimator = visualRoot ? visualRoot.GetComponentInChildren<Animator>() : null;
            visualParts = visualRoot ? visualRoot.GetComponentsInChildren<SpriteRenderer>(true) : new SpriteRenderer[0];
            visualColors = new Color[visualParts.Length];
            // Original colours are cached so the flash and blink tints in LateUpdate are
            // recomputed from them each frame instead of compounding.
            for (int i = 0; i < visualParts.Length; i++) visualColors[i] = visualParts[i].color;
            // Triggers are included and layers ignored, so the overlap queries find hazards,
            // pickups and exits on any layer.
            filter = new ContactFilter2D { useTriggers = true, useLayerMask = false, useDepth = false };
            // Respawn(false) clears any checkpoint and places the rabbit at the level entrance.
            Respawn(false);
            visualPresentation = GetComponentInChildren<LunarRabbitAnimator>(true);
            if (visualPresentation) visualPresentation.ResetToIdle();
        }

        public void Respawn(bool useCheckpoint = false)
        {
            RespawnVersion++; damageFlash = 0f; visualTilt = visualTiltVelocity = 0f;
            runWeight = runWeightVelocity = runPhase = runLift = runCompression = 0f;
            if (visualRoot) { visualRoot.localPosition = visualBasePosition; visualRoot.localScale = visualScale; }
            // A fresh start forgets both the checkpoint and the remembered safe ground; a
            // checkpoint respawn keeps them.
            if (!useCheckpoint) { HasCheckpoint = false; hasSafeGround = false; }
            // A checkpoint respawn with no saved checkpoint still falls back to the entrance.
            V2 target = useCheckpoint && HasCheckpoint ? checkpoint : level.ToCore(level.entrance.position);
            Model.Teleport(target);
            RememberSafeGround();
            if (input) input.ClearActions();
            // Setting both interpolation endpoints to the new spot keeps the render from sliding
            // over from the old position.
            SnapRender();
        }

        // Кандидат в чекпоинт проверяется на границы уровня, свободное место, ровный пол под
        // обеими сторонами тела и отсутствие рядом шипа/монстра.
        bool IsSafeGround(V2 p)
        {
            // r is the collision radius plus skin and is used by the ground probe, the cell checks
            // and the hazard search.
            float r = Model.Tuning.Radius + Model.Tuning.Skin;
            if (p.X < level.killBoundsMin.x || p.X > level.killBoundsMax.x || p.Y < level.killBoundsMin.y || p.Y > level.killBoundsMax.y) return false;
            if (Model.OverlapsTerrain(p)) return false;
            SweepHit g = Model.Tuning.FlatFeet
                ? GridSweep.CastFlat(Model.Grid, p, new V2(0f, -0.03f), r, Model.Tuning.SideWallPadding)
                : GridSweep.Cast(Model.Grid, p, new V2(0f, -0.03f), r);
            // Requires ground within 0.03 units below and a normal almost straight up: a normal Y
            // of 0.9995 permits only about 1.8 degrees of slope.
            if (!g.Found || g.Normal.Y < 0.9995f) return false;
            // Под обеими сторонами тела должна быть твёрдая клетка, иначе рядом край над пустотой.
            int groundCell = Mathf.FloorToInt(p.Y - r - 0.08f);
            // Probing at ±65% of r tests the cells under each side: at x 4.0 with r 0.5 those are
            // cells 3 and 4.
            if (!Model.Grid.Has(Mathf.FloorToInt(p.X - r * .65f), groundCell) || !Model.Grid.Has(Mathf.FloorToInt(p.X + r * .65f), groundCell)) return false;
            // Чекпоинт не должен указывать внутрь шипа/монстра
            checkpointHits.Clear();
            // The search circle is 0.15 larger than the body, so a hazard that is near but not yet
            // touching also rejects the spot.
            Physics2D.OverlapCircle(level.ToWorld(p), r + 0.15f, filter, checkpointHits);
            foreach (var c in checkpointHits)
                if (c && c.GetComponentInParent<Hazard>()) return false;
            return true;
        }

        void RememberSafeGround()
        {
            // Only grounded positions are candidates, so a point is remembered only while the
            // rabbit stands on something.
            if (Model != null && Model.Grounded && IsSafeGround(Model.Position)) { lastSafeGround = Model.Position; hasSafeGround = true; }
        }

        public bool SaveCheckpoint()
        {
            // Отдельно проверяется и реально стоящее тело, и последний настоящий ground. Если в кадре
            // открытия центр находится в жёстком шипе или рядом с пустотой, прежний кандидат не затирается.
            RememberSafeGround();
            // An older remembered point is checked again against the current grid and hazard
            // colliders; if it fails, the method returns false and the previous checkpoint stays
            // as it was.
            if (!hasSafeGround || !IsSafeGround(lastSafeGround)) return false;
            checkpoint = lastSafeGround;
            HasCheckpoint = true;
            return true;
        }

        public void SnapRender()
        {
            current = previous = LogicalPosition;
            transform.position = new Vector3(current.x, current.y, 0f);
        }

        /// <summary>
        /// Starts a 0.22 s flash, counted down in unscaled time by LateUpdate, which drives the red
        /// tint, the shake and the scale pop.
        /// </summary>
        public void PlayDamageFeedback() { damageFlash = .22f; }

        void FixedUpdate()
        {
            if (Model == null || !session || !session.CanPlay)
            {
                // While play is paused or over, both endpoints follow the model so no
                // interpolation gap builds up.
                if (Model != null) current = previous = LogicalPosition;
                return;
            }
            // Tuning is refreshed from the movement profile every fixed step, so profile changes
            // take effect during play.
            if (level && level.movement) level.movement.ApplyTo(Model.Tuning);

            // Any non-kinematic body pose written since the previous FixedUpdate must become
            // part of the physics world before a forward collision sweep starts.
            Physics2D.SyncTransforms();
            previous = current;
            // The jump press is consumed once per fixed step and given only to the first substep,
            // so one press never triggers several jumps.
            bool jumpPressed = input && input.ConsumeJump();
            // Substeps keep each physics step at or below 5 ms: a 0.02 s fixed step gives 4
            // substeps of 0.005 s, and 0.0167 s gives 4 of about 0.0042 s.
            int substeps = Mathf.Max(1, Mathf.CeilToInt(Time.fixedDeltaTime / 0.005f));
            float stepDt = Time.fixedDeltaTime / substeps;
            // Checking CanPlay stops stepping as soon as damage, a fall or an exit ends play.
            for (int i = 0; i < substeps && session.CanPlay; i++)
            {
                int jumpCount = Model.JumpCount;
                Model.Step(stepDt, input ? input.Axis : 0f, i == 0 && jumpPressed, input && input.FastFall, 0f, input && input.JumpHeld);
                // A changed jump counter means the model actually jumped, which cues the jump
                // sound.
                if (Model.JumpCount != jumpCount) GameAudio.Cue("jump");
                RememberSafeGround();
                // Interactions are checked after every substep rather than once per frame; a true
                // result stops the loop.
                if (CheckInteractions()) break;
                V2 p = Model.Position;
                // Leaving the kill bounds reports a fall to the session and stops stepping.
                if (p.X < level.killBoundsMin.x || p.X > level.killBoundsMax.x || p.Y < level.killBoundsMin.y || p.Y > level.killBoundsMax.y) { session.Fall(); break; }
            }
            current = LogicalPosition;
            // A squared distance above 4 means more than 2 units moved in one fixed step, which is
            // treated as a teleport.
            Vector2 delta = current - previous;
            // Respawn/checkpoint teleport; never smear it both neighbouring frames.
            if (delta.sqrMagnitude > 4f) previous = current;
        }

        bool CheckInteractions()
        {
            overlaps.Clear();
            // Uses the bare radius without skin, so only actual contact counts.
            Physics2D.OverlapCircle(LogicalPosition, Model.Tuning.Radius, filter, overlaps);
            foreach (var c in overlaps)
                if (c && c.GetComponentInParent<Hazard>() && session.Damage()) return true;
            foreach (var c in overlaps)
                if (c && c.gameObject.activeInHierarchy && c.GetComponentInParent<Pickup>() is Pickup p) session.Collect(p);
            foreach (var c in overlaps)
                if (c && c.GetComponentInParent<LevelExit>()) session.TryExit(c.GetComponentInParent<LevelExit>());
            // Returning true once play has ended makes FixedUpdate stop its substep loop.
            return !session.CanPlay;
        }

        void LateUpdate()
        {
            if (Model == null) return;
            // alpha is how far render time is past the last fixed step: 0.01 s into a 0.02 s step
            // gives 0.5, drawing halfway between previous and current; when not playing, current
            // is used.
            float alpha = session.CanPlay ? Mathf.Clamp01((Time.time - Time.fixedTime) / Time.fixedDeltaTime) : 1f;
            Vector2 render = Vector2.Lerp(previous, current, alpha);
            transform.position = new Vector3(render.x, render.y, 0f);

            damageFlash = Mathf.Max(0f, damageFlash - Time.unscaledDeltaTime);
            if (visualRoot)
            {
                var settings = level.movement;
                // На земле и во время посадки при появлении наклона нет; в воздухе тело покачивается.
                float tilt = Model.Grounded || (visualPresentation && visualPresentation.SettlingAtSpawn) ? 0f : Mathf.Sin(Time.time * settings.airTiltFrequency * Mathf.PI * 2f) * settings.airTiltDegrees;
                visualTilt = Mathf.SmoothDampAngle(visualTilt, tilt, ref visualTiltVelocity, settings.visualTiltSmoothTime);
                visualRoot.localRotation = Quaternion.Euler(0f, 0f, visualTilt);
                if (bodyRenderer && input)
                {
                    // Facing follows horizontal velocity above 0.15; below that it follows the
                    // input axis only on the ground, and values within 0.3 leave the sprite's
                    // facing unchanged.
                    float facingAxis = Mathf.Abs(Model.Velocity.X) > .15f ? Model.Velocity.X : Model.Grounded ? input.Axis : 0f;
                    if (Mathf.Abs(facingAxis) > .3f) bodyRenderer.flipX = facingAxis < 0f;
                }
                GroundRunVisual(settings, out float hop, out float groundSquash);
                // Shake and flash run on unscaled time, so they keep animating when the time scale
                // is zero.
                Vector3 shake = damageFlash > 0f ? new Vector3(Mathf.Sin(Time.unscaledTime * 90f) * .035f, 0f, 0f) : Vector3.zero;
                // Lowering the body by radius × squash keeps the flattened sprite on the floor.
                visualRoot.localPosition = visualBasePosition + shake + new Vector3(0f, hop - Model.Tuning.Radius * groundSquash, 0f);
                // pop rises from 0 to 0.07 and back as damageFlash runs from 0.22 to 0; with 0.11
                // s left the scale is 1.07 times normal.
                float pop = damageFlash > 0f ? Mathf.Sin((1f - damageFlash / .22f) * Mathf.PI) * .07f : 0f;
                visualRoot.localScale = Vector3.Scale(visualScale, new Vector3(1f + groundSquash * .5f, 1f - groundSquash, 1f)) * (1f + pop);
            }
            if (visualParts != null)
            {
                // Во время неуязвимости рисунок моргает.
                bool blink = damageFlash <= 0f && session.Invulnerable && ((int)(Time.unscaledTime * 10f) % 2 == 0);
                for (int i = 0; i < visualParts.Length; i++) if (visualParts[i])
                {
                    Color c = visualColors[i];
                    // The red tint fades with the flash, from strength 0.65 at the start to 0.325
                    // halfway.
                    if (damageFlash > 0f) c = Color.Lerp(c, new Color(1f, .3f, .3f, c.a), .65f * damageFlash / .22f);
                    if (blink) c.a *= .45f;
                    visualParts[i].color = c;
                }
            }
        }

        void GroundRunVisual(MovementProfile settings, out float hop, out float squash)
        {
            hop = squash = 0f;
            // With play stopped dt is zero, so the run blend and the airborne relaxation freeze.
            float sourceDt = session && session.CanPlay ? Time.deltaTime : 0f;
            if (!Model.Grounded)
            {
                // Прыжок рождается с текущего визуального высокого контакта и релаксирует вниз.
                runWeight = runWeightVelocity = 0f;
                if (sourceDt > 0f)
                {
                    // Lift decays at the upward speed while rising and otherwise at 1.4 units per
                    // second; compression decays at 1 per second.
                    float release = Model.Velocity.Y > 0f ? Model.Velocity.Y : 1.4f;
                    runLift = Mathf.MoveTowards(runLift, 0f, release * sourceDt);
                    runCompression = Mathf.MoveTowards(runCompression, 0f, sourceDt);
                }
                hop = runLift; squash = runCompression;
                return;
            }
            // Ground speed as a fraction of the profile speed: 3 against a speed of 6 gives 0.5;
            // the 0.1 floor keeps the divisor above zero.
            float target = Mathf.Clamp01(Mathf.Abs(Model.Velocity.X) / Mathf.Max(.1f, settings.speed));
            // Только стандартное состояние Run является источником фазы.
            bool standardRun = false;
            if (visualAnimator && visualAnimator.isActiveAndEnabled && visualAnimator.runtimeAnimatorController)
            {
                var state = visualAnimator.GetCurrentAnimatorStateInfo(0);
                standardRun = state.shortNameHash == RunState;
                // normalizedTime keeps growing across loops; Repeat below wraps it back into 0..1.
                if (standardRun) runPhase = state.normalizedTime;
            }
            bool runnerReady = settings.lunarRun && standardRun;
            if (sourceDt > 0f)
                runWeight = Mathf.SmoothDamp(runWeight, runnerReady ? target : 0f, ref runWeightVelocity,
                                             Mathf.Max(.01f, settings.runBlendTime), float.PositiveInfinity, sourceDt);
            float progress = Mathf.Repeat(runPhase + settings.runPhaseOffset, 1f);
            float rawLift = settings.EvaluateRunLift(progress);
            hop = settings.runHopHeight * rawLift * runWeight;
            // Squash peaks when the lift curve is 0 and falls off quadratically as the lift rises.
            squash = settings.runSquash * (1f - rawLift) * (1f - rawLift) * runWeight;
            if (hop > 0f)
            {
                SweepHit blocked = Model.Tuning.FlatFeet
                    ? GridSweep.CastFlat(Model.Grid, Model.Position, new V2(0f, hop), Model.Tuning.Radius + Model.Tuning.Skin, Model.Tuning.SideWallPadding)
                    : GridSweep.Cast(Model.Grid, Model.Position, new V2(0f, hop), Model.Tuning.Radius + Model.Tuning.Skin);
                // A hop that would reach a ceiling is cut to the free fraction minus 0.002, so the
                // drawn body stops just short of the tile.
                if (blocked.Found) hop = Mathf.Max(0f, hop * blocked.Fraction - 0.002f);
            }
            // The last grounded hop and squash seed the airborne branch, so leaving the ground
            // relaxes from the current pose instead of snapping.
            runLift = hop; runCompression = squash;
        }

        void OnDrawGizmosSelected()
        {
            if (!level || !level.movement) return;
            Gizmos.color = Color.cyan;
            // Draws the flat-feet box including skin and side padding, or a circle of the bare
            // radius otherwise.
            if (level.movement.flatFeet)
                Gizmos.DrawWireCube(transform.position, new Vector3(2f * (level.movement.radius + level.movement.skin + level.movement.sideWallPadding), 2f * (level.movement.radius + level.movement.skin), .02f));
            else
                Gizmos.DrawWireSphere(transform.position, level.movement.radius);
            if (Model != null && Model.Grounded) { Vector2 g = LogicalPosition; Gizmos.DrawLine(g, g + Vector2.up); }
        }
    }
}
