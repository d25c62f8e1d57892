using System;

namespace MissionMoon.Core
{
    /// <summary>Control principles of the rabbit game shared by all floors.</summary>
    public sealed class FloorTuning
    {
        // Body radius, collision skin and horizontal motion.
        public float Radius = 0.46f, Skin = 0.012f, Speed = 4.8f, Acceleration = 35f, AirAcceleration = 28f;
        public float SideWallPadding;

        /// <summary>Deceleration on the ground at zero input; <c>0</c> keeps <see cref="Acceleration"/>.</summary>
        public float GroundBraking;
        public float AirSpeed = 4.8f, AirBraking = 28f, ApexGravityMultiplier = 1f;

        /// <summary>Flight mode: a jump starts an ascending flight and no air jumps are granted.</summary>
        public bool FloatingFlight;

        // Input smoothing, fall easing, fast-fall blending and recovery from excess fall speed.
        public float InputSmoothTime, FallEaseTime, FastFallBlendTime, FallRecoveryAcceleration;

        /// <summary>Flat-bottomed collision with side wall padding instead of a round body.</summary>
        public bool FlatFeet;
        public bool VariableJump, CappedAscent;
        public float RiseSpeed = 3.5f, RiseAcceleration = 6f;

        /// <summary>How long a held jump keeps boosting the ascent, and by how much.</summary>
        public float JumpHoldTime = 0.65f, JumpHoldAcceleration = 4.6f;

        /// <summary>Vertical speed limits of the flight mode.</summary>
        public float VerticalSpeed = 3f, VerticalAcceleration = 2.8f;

        // Release braking, minimum jump height, a smooth jump start and preserved jump height.
        public float ReleaseBraking, MinimumJumpHeight;
        public float JumpSpeed = 10.6f, JumpStartTime = 0.08f, Gravity = 23f, TerminalSpeed = 23f;
        public bool PreserveJumpHeight = true;
        public float FastFallMultiplier = 2.5f, FastFallTerminalSpeed = 23f;
        public int ExtraAirJumps;
        public float CoyoteTime = 0.1f, JumpBuffer = 0.12f;
    }

    /// <summary>Shared humanized side-scroller motion with XY collision against a <see cref="SolidGrid"/>.</summary>
    public sealed class RabbitPhysics
    {
        public readonly FloorTuning Tuning;
        public SolidGrid Grid { get; private set; }
        public V2 Position { get; private set; }
        public V2 Velocity { get; private set; }
        public bool Grounded { get; private set; }
        public int JumpCount { get; private set; }

        /// <summary>Additional jumps after the ground jump that are not initiated on ground.</summary>
        public int AirJumpCount { get; private set; }

        /// <summary>Total horizontal distance travelled.</summary>
        public float RolledDistance { get; private set; }

        public int AirJumpsRemaining { get; private set; }
        public bool AscendingFlight { get; private set; }
        /// <summary>
        /// Sweeps use the radius plus skin; the overlap tests in Teleport and OverlapsTerrain use
        /// the bare radius.
        /// </summary>
        private float Radius { get { return Tuning.Radius + Tuning.Skin; } }

        public RabbitPhysics(SolidGrid grid, FloorTuning tuning)
        {
            Grid = grid;
            Tuning = tuning;
        }

        public void Teleport(V2 p)
        {
            if (Tuning.FlatFeet)
            {
                V2 settled;
                if (!GridSweep.TryFitFlat(Grid, p, Radius, Tuning.SideWallPadding, out settled)) throw new ArgumentException("Вход пересекает грунт или слишком узок для бокового отступа.");
                p = settled;
            }
            else if (Grid.Overlaps(p, Tuning.Radius, 0.0001f)) throw new ArgumentException("Вход пересекает грунт.");
            Position = p;
            // Resets every jump, fall and input state, so nothing from before the teleport carries
            // over.
            smoothedAxis = fallElapsed = fastFallBlend = 0f;
            holdAllowed = false; holdRemaining = 0f; AscendingFlight = false; AirJumpsRemaining = Tuning.ExtraAirJumps;
            Velocity = new V2();
            Grounded = false;
            slidingCorner = false;
            releaseBraking = false;
            coyote = buffered = launchRemaining = 0f;
            // A spawn resting on ground is grounded at once, without waiting for a step.
            ProbeSupport();
        }

        public void Step(float dt, float axis, bool jump, bool fastFall = false, float verticalAxis = 0f, bool jumpHeld = false)
        {
            if (dt <= 0f) return;
            // Callers must split longer frames into steps of at most 0.011 s.
            if (dt > 0.011f) throw new ArgumentOutOfRangeException("dt");
            axis = Scalar.Clamp(axis, -1f, 1f);
            verticalAxis = Scalar.Clamp(verticalAxis, -1f, 1f);
            coyote = Math.Max(0f, coyote - dt);
            // Jump is a press edge; buffering remembers it for JumpBuffer seconds, so a press just
            // before landing still jumps.
            buffered = jump ? Tuning.JumpBuffer : Math.Max(0f, buffered - dt);
            ProbeSupport();
            if (Grounded) AirJumpsRemaining = Tuning.ExtraAirJumps;

            // A ground jump needs both a buffered press and coyote time left. An air jump needs a
            // fresh press and is never granted in flight mode.
            bool ground = buffered > 0f && coyote > 0f, air = !Tuning.FloatingFlight && !ground && jump && AirJumpsRemaining > 0;
            if (ground || air)
            {
                if (air) { AirJumpsRemaining--; AirJumpCount++; }
                JumpCount++;
                releaseBraking = false;
                jumpBaseY = Position.Y;
                buffered = coyote = 0f;
                Grounded = false;
                holdAllowed = Tuning.VariableJump; holdRemaining = Tuning.JumpHoldTime; AscendingFlight = Tuning.FloatingFlight;
                // Clearing vertical speed makes the jump independent of the fall speed before it.
                Velocity = new V2(Velocity.X, 0f);
                // A smooth start accelerates evenly over JumpStartTime. Without height
                // preservation this reaches JumpSpeed: 10.6 / 0.08 = 132.5 per s².
                if (Tuning.JumpStartTime > 0.0001f) { launchRemaining = Tuning.JumpStartTime; launchAcceleration = (Tuning.PreserveJumpHeight ? SmoothLaunchPeak(dt) : Tuning.JumpSpeed) / Tuning.JumpStartTime; }
                else Velocity = new V2(Velocity.X, Tuning.JumpSpeed);
            }
            // Only the input value delivered to motion is smoothed.
            smoothedAxis = Tuning.InputSmoothTime > 0f ? smoothedAxis + (axis - smoothedAxis) * (1f - (float)Math.Exp(-dt / Tuning.InputSmoothTime)) : axis;
            // Snaps residue to zero so horizontal motion can fully stop.
            if (Math.Abs(smoothedAxis) < 0.0001f) smoothedAxis = 0f;
            fastFallBlend = Tuning.FastFallBlendTime > 0f ? Scalar.MoveTowards(fastFallBlend, fastFall ? 1 : 0, dt / Tuning.FastFallBlendTime) : (fastFall ? 1 : 0);
            fallElapsed = Velocity.Y <= 0f && !Grounded ? fallElapsed + dt : 0f;
            // The fall ease is a Hermite curve whose zero slope at the apex softens the turn from rising to falling.
            float progress = Tuning.FallEaseTime > 0f ? Scalar.Clamp(fallElapsed / Tuning.FallEaseTime, 0f, 1f) : 1f;
            // Smoothstep 3p² − 2p³: p = 0.5 gives 0.5, and the slope is zero at both ends.
            progress = progress * progress * (3f - 2f * progress);
            // While falling, gravity blends from ApexGravityMultiplier to 1 over FallEaseTime;
            // otherwise it is 1.
            float gravity = Velocity.Y <= 0f && !Grounded ? Tuning.ApexGravityMultiplier + (1f - Tuning.ApexGravityMultiplier) * progress : 1f;
            // A fully blended fast fall with the default 2.5 adds 1.5, so gravity is ×2.5 while
            // falling.
            gravity += (Math.Max(1f, Tuning.FastFallMultiplier) - 1f) * fastFallBlend;
            float launch = Math.Min(dt, launchRemaining);
            launchRemaining -= launch;
            // With no input, braking rates replace acceleration. A GroundBraking of 0 keeps
            // Acceleration.
            float targetAcceleration = Grounded ? (Math.Abs(axis) < 0.01f && Tuning.GroundBraking > 0f ? Tuning.GroundBraking : Tuning.Acceleration) : (Math.Abs(axis) < 0.01f ? Tuning.AirBraking : Tuning.AirAcceleration), targetSpeed = Grounded ? Tuning.Speed : Tuning.AirSpeed;
            // Constant launch acceleration during the short startup, gravity for the rest of the step.
            float verticalVelocity = Velocity.Y + launchAcceleration * launch - Tuning.Gravity * gravity * (dt - launch);
            // The brake starts at the button release or when the body begins to descend — including the air
            // jump: the velocity is bled at any point during the whole ascent, not only inside the hold window.
            if (Tuning.VariableJump)
            {
                if (holdAllowed && !jumpHeld && Tuning.ReleaseBraking > 0f) releaseBraking = true;
                // The hold ends on release, on fast fall, or once the body descends after the hold
                // has begun.
                if (!jumpHeld || fastFall || (Velocity.Y <= 0f && holdRemaining < Tuning.JumpHoldTime)) holdAllowed = false;
                float hold = holdAllowed ? Math.Min(dt, Math.Max(0f, holdRemaining)) : 0f;
                if (Tuning.CappedAscent && hold > 0f)
                {
                    float straight = Math.Max(0f, hold - launch);
                    // The held part moves toward max(JumpSpeed, RiseSpeed) at RiseAcceleration;
                    // gravity applies only to the rest of the step.
                    verticalVelocity = Scalar.MoveTowards(Velocity.Y + launchAcceleration * launch, Math.Max(Tuning.JumpSpeed, Tuning.RiseSpeed), Tuning.RiseAcceleration * straight) - Tuning.Gravity * gravity * Math.Max(0f, dt - launch - straight);
                }
                else if (!Tuning.CappedAscent) verticalVelocity += (Tuning.Gravity + Tuning.JumpHoldAcceleration) * hold;
                holdRemaining = Math.Max(0f, holdRemaining - dt);
            }
            // The release brake waits for the launch to end and for MinimumJumpHeight above the
            // take-off point.
            if (releaseBraking && launchRemaining <= 0f && verticalVelocity > 0f && Position.Y >= jumpBaseY + Tuning.MinimumJumpHeight) verticalVelocity = Scalar.MoveTowards(verticalVelocity, 0f, Tuning.ReleaseBraking * dt);
            float terminal = Tuning.FloatingFlight ? -Math.Max(Tuning.TerminalSpeed, verticalAxis < 0f ? Tuning.VerticalSpeed : 0f) : -(Tuning.TerminalSpeed + (Tuning.FastFallTerminalSpeed - Tuning.TerminalSpeed) * fastFallBlend);
            if (verticalVelocity < terminal)
            {
                // A body already beyond terminal speed, for example when the fast-fall limit
                // drops, eases back at FallRecoveryAcceleration instead of snapping.
                if (Velocity.Y < terminal) verticalVelocity = launch > 0f ? verticalVelocity : Scalar.MoveTowards(Velocity.Y, terminal, (Tuning.FallRecoveryAcceleration > 0f ? Tuning.FallRecoveryAcceleration : Tuning.Gravity) * dt);
                else verticalVelocity = terminal;
            }
            // While sliding down a slanted corner without horizontal input the horizontal velocity is preserved.
            float horizontalVelocity = slidingCorner && Math.Abs(axis) < 0.001f ? Velocity.X : Scalar.MoveTowards(Velocity.X, Math.Abs(axis) < 0.001f ? 0f : smoothedAxis * targetSpeed, targetAcceleration * dt);
            Velocity = new V2(horizontalVelocity, verticalVelocity);
            V2 startingPosition = Position;
            // Horizontal motion is swept before vertical motion. A wall hit zeroes X speed but
            // leaves the fall intact.
            float distance = Velocity.X * dt; SweepHit wall = CastMotion(new V2(distance, 0f)); if (wall.Found) { distance *= wall.Fraction; Position += wall.Normal * 0.0001f; Velocity = new V2(0f, Velocity.Y); } Position += new V2(distance, 0f);
            V2 remaining = new V2(0f, Velocity.Y * dt); Grounded = false; slidingCorner = false;
            // At most six slides per step; a leftover below 1e-6 units is dropped.
            for (int i = 0; i < 6 && remaining.SqrMagnitude > 0.000000000001f; i++)
            {
                SweepHit hit = CastMotion(remaining);
                if (!hit.Found) { Position += remaining; break; }
                bool falling = Velocity.Y <= 0f;
                // Stop at the contact point, nudged off the surface along its normal.
                Position += remaining * hit.Fraction + hit.Normal * 0.0001f;
                // Only normals within about 1.8° of straight up count as standing ground; other
                // upward normals mark a slanted-corner slide.
                bool standingSurface = falling && hit.Normal.Y > 0.9995f;
                if (standingSurface) Land();
                else if (falling && hit.Normal.Y > 0f) slidingCorner = true;
                float against = V2.Dot(Velocity, hit.Normal); if (against < 0f) Velocity -= hit.Normal * against;
                if (falling) Velocity = new V2(Velocity.X, Math.Min(0f, Velocity.Y));
                // Landing or a ceiling hit ends the launch and the hold.
                if (standingSurface || hit.Normal.Y < -0.001f) { launchRemaining = 0f; holdAllowed = false; holdRemaining = 0f; }
                if (Tuning.FloatingFlight && hit.Normal.Y < -0.001f) AscendingFlight = false;
                // Leftover time after the contact point is swept along the blocking surface tangent. If the tangent still points
                // downward, the player kept falling and is grounded by the explicit ground probe.
                remaining *= 1f - hit.Fraction;
                against = V2.Dot(remaining, hit.Normal); if (against < 0f) remaining -= hit.Normal * against;
                // While falling, the slide along a surface never turns upward.
                if (falling && remaining.Y > 0f) remaining = new V2(remaining.X, 0f);
            }
            if (!Grounded) ProbeSupport();
            // Signed: leftward motion subtracts.
            RolledDistance += Position.X - startingPosition.X;
            if (Grounded) { coyote = Tuning.CoyoteTime; AirJumpsRemaining = Tuning.ExtraAirJumps; AscendingFlight = false; }
        }

        private SweepHit CastMotion(V2 delta)
        {
            if (!Tuning.FlatFeet) return GridSweep.Cast(Grid, Position, delta, Radius);
            return GridSweep.CastFlat(Grid, Position, delta, Radius, Tuning.SideWallPadding);
        }

        /// <summary>
        /// One point-versus-terrain test in the terms of the level itself (shot geometry is settled against
        /// the very same rule; <see cref="SolidGrid.Overlaps"/> remains only the sweeps' primitive).
        /// </summary>
        public bool OverlapsTerrain(V2 point)
        {
            if (!Tuning.FlatFeet) return Grid.Overlaps(point, Tuning.Radius, 0.0001f);
            return GridSweep.OverlapsFlat(Grid, point, Tuning.Radius, Tuning.SideWallPadding);
        }

        private void Land()
        {
            Grounded = true;
            coyote = Tuning.CoyoteTime; fallElapsed = fastFallBlend = 0f; Velocity = new V2(Velocity.X, 0f); launchRemaining = 0f; holdAllowed = false; holdRemaining = 0f; releaseBraking = false;
            AscendingFlight = false;
            AirJumpsRemaining = Tuning.ExtraAirJumps;
        }

        private void ProbeSupport()
        {
            // No probe while rising or launching, so a new jump is not cancelled by the floor it
            // leaves.
            if (Velocity.Y > 0.01f || launchRemaining > 0f) return;
            Grounded = false;
            SweepHit hit = CastMotion(new V2(0f, -0.025f));
            // Snaps down onto ground found within 0.025 units.
            if (hit.Found && hit.Normal.Y > 0.9995f) { Position += new V2(0f, -0.025f * hit.Fraction) + hit.Normal * 0.0001f; Land(); }
            else if (Tuning.FlatFeet && hit.Found && hit.Normal.Y > 0f) slidingCorner = true;
        }

        private bool holdAllowed, releaseBraking, slidingCorner;
        private float jumpBaseY, smoothedAxis, fallElapsed, fastFallBlend, holdRemaining, coyote, buffered, launchRemaining, launchAcceleration, calibratedDt, calibratedPeak;

        /// <summary>Constant acceleration during the start makes its simulated peak height equal the normal jump peak.</summary>
        private float SmoothLaunchPeak(float dt)
        {
            // Cached per dt and recalculated only when the step length changes.
            if (Math.Abs(calibratedDt - dt) < 0.0000001f) return calibratedPeak;
            int  steps = (int)Math.Floor(Tuning.JumpSpeed / (Tuning.Gravity * dt));
            // The peak of an instant jump at this dt: the sum of per-step rises until speed
            // reaches zero. For JumpSpeed 10.6, Gravity 23 and dt 0.01 this gives 46 steps and an
            // area of about 2.39.
            float area = steps * Tuning.JumpSpeed * dt - Tuning.Gravity * dt * dt * steps * (steps + 1) * 0.5f;
            float low = 0f, high = Tuning.JumpSpeed;
            // Bisection on the launch speed: 22 halvings narrow [0, 10.6] to about 2.5e-6.
            for (int iteration = 0; iteration < 22; iteration++)
            {
                float peak = (low + high) * 0.5f, remaining = Tuning.JumpStartTime, speed = 0f, simulated = 0f;
                // The 10,000 iteration cap bounds the simulation even for extreme tuning.
                for (int i = 0; i < 10000; i++)
                {
                    float accelerated = Math.Min(dt, remaining); remaining -= accelerated;
                    speed += peak / Tuning.JumpStartTime * accelerated - Tuning.Gravity * (dt - accelerated);
                    if (speed <= 0f && remaining <= 0f) break;
                    simulated += speed * dt;
                }
                if (simulated < area) low = peak; else high = peak;
            }
            calibratedDt = dt; calibratedPeak = (low + high) * 0.5f;
            return calibratedPeak;
        }
    }
}
