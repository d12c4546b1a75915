using System;
using UnityEngine;

namespace FlyPrototype
{
    /// <summary>Progress of one collectible chain: how many items it holds,
    /// how many were collected, and whether it failed or was already paid out.</summary>
    public sealed class ChainProgress
    {
        public int Id;
        public int Total;
        public int Collected;
        public bool Failed;
        public bool Awarded;
    }

    /// <summary>Pulsing-hazard intensity, pure and testable. Fade to neutral,
    /// a weak window, then the rise back to full strength.</summary>
    public static class TrapPulse
    {
        public static float Level(float age, ProgressionSettings s, out int phase)
        {
            float cycle = s.FadePhase + s.WeakPhase + s.RisePhase + s.StrongPhase;
            // Repeat wraps age into [0, cycle); e.g. phases 1, 2, 1, 3 give a 7 s cycle, so age
            // 9.5 lands at 2.5, inside the weak window.
            float a = Mathf.Repeat(age, cycle);
            if (a < s.FadePhase) { phase = 0; return 1f - FlyBalance.Smooth(a / s.FadePhase); }
            a -= s.FadePhase;
            if (a < s.WeakPhase) { phase = 1; return 0f; }
            a -= s.WeakPhase;
            if (a < s.RisePhase) { phase = 2; return FlyBalance.Smooth(a / s.RisePhase); }
            phase = 3; return 1f;
        }

        public static void Update(KitchenObject h, float dt, ProgressionSettings s)
        {
            if (!h.Pulsing) return;
            h.MotionAge += dt;
            float lvl = Level(h.MotionAge, s, out h.PulsePhase);
            h.RadiusScale = Mathf.Lerp(s.MinPulseRadius, 1f, lvl);
            h.ForceScale = Mathf.Lerp(s.MinPulseForce, s.MaxPulseForce, lvl);
            // Brightness never drops below 0.28, even in the weak window.
            h.Brightness = Mathf.Lerp(0.28f, 1f, lvl);
        }
    }

    /// <summary>
    /// The slingshot: stay inside a hazard's outer radius long enough while turning
    /// around it and leave with speed -> a short boost. Distance-driven, so it works
    /// the same in top-down and third-person.
    /// </summary>
    public sealed class SlingshotController
    {
        private KitchenObject tracked;
        private float dwell, arc, lastAngle;

        public float Remaining { get; private set; }
        public float Cooldown { get; private set; }

        public void Reset()
        {
            tracked = null;
            Remaining = Cooldown = dwell = arc = 0f;
        }

        /// <summary>Advance timers; returns true exactly once when a slingshot fires.</summary>
        public bool Step(FlySimulation run, float dt)
        {
            ProgressionSettings s = run.Settings;
            Remaining = Mathf.Max(0f, Remaining - dt);
            Cooldown = Mathf.Max(0f, Cooldown - dt);
            // While golden time runs or the feature is off, any orbit in progress and any active
            // boost are dropped.
            if (!s.EnableSlingshot || run.GoldenRemaining > 0f)
            {
                tracked = null; dwell = arc = Remaining = 0f;
                return false;
            }
            KitchenObject near = null;
            // Only the first hazard in list order whose outer radius contains the player is
            // tracked.
            foreach (var h in run.Course.Hazards)
                if (KitchenArtwork.HazardDistance(h, run.Motor.Position) < h.OuterRadius)
                { near = h; break; }

            if (near != null)
            {
                Vector2 c = KitchenArtwork.HazardCenter(near, run.Motor.Position);
                Vector2 o = run.Motor.Position - c;
                float a = Mathf.Atan2(o.y, o.x);
                // Switching to a different hazard restarts dwell and arc, and seeds lastAngle so
                // the first frame adds no turn.
                if (tracked != near) { tracked = near; dwell = arc = 0f; lastAngle = a; }
                dwell += dt;
                // DeltaAngle takes the shortest signed step, so crossing the ±180° seam adds a
                // small step rather than a full turn; its absolute value makes clockwise and
                // counter-clockwise circling count the same.
                arc += Mathf.Abs(Mathf.DeltaAngle(lastAngle * Mathf.Rad2Deg, a * Mathf.Rad2Deg)) * Mathf.Deg2Rad;
                lastAngle = a;
                return false;
            }
            // Judged only on the first frame outside every outer radius, against the last hazard
            // tracked; speed is checked at that exit frame.
            bool fire = tracked != null && dwell >= s.SlingshotDwell && arc >= s.SlingshotTurn
                && run.Motor.Velocity.magnitude >= s.SlingshotExitSpeed && Cooldown <= 0f;
            // Tracking clears whether or not it fired, so a failed exit needs a fresh orbit.
            tracked = null; dwell = arc = 0f;
            if (fire)
            {
                Remaining = s.SlingshotDuration;
                Cooldown = s.SlingshotCooldown;
            }
            return fire;
        }
    }
}
