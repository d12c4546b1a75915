/*
 * Advances one run of the game in fixed steps through Tick, which does nothing outside Play. Each
 * tick runs timers, then the hazard and golden pulls feed Motor.Step. Obstacles and screen bounds
 * then correct the fly, and the course scrolls. Events and Slingshot are stepped with this
 * simulation. Food pickup, one hazard collision, swatters and the checkpoint test follow. The
 * returned TickEvent reports what happened in that step. Reset sanitizes Settings before the other
 * parts are reset from it, and puts the run in Play or Menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyPrototype
{
    /// <summary>
    /// One run: the fly, the scrolling kitchen, its fields, food, legs, checkpoints and swatters,
    /// advanced in fixed steps by FlyGame.
    /// </summary>
    public sealed class FlySimulation
    {
        public enum RunState { Menu, Play, Paused, GameOver }
        /// <summary>
        /// Flags for a single Tick, all false by default; several can be set in one tick, such as
        /// Collected and Hit.
        /// </summary>
        public struct TickEvent
        {
            public bool Collected, ChainCompleted, GoldenCaught, GoldenAppeared, SlingshotBoost, Hit, SwatterHit, Died;
            public KitchenItem HitKind;
        }
        public sealed class Swatter
        {
            public Vector2 Position;
            /// <summary>
            /// Warning is the age at which the strike begins; Lifetime is the age at which the
            /// swatter is removed.
            /// </summary>
            public float Age, Warning, ApproachDuration, ApproachDistance, ApproachSpeed, SpeedMultiplier, Lifetime;
            public bool Dangerous;
            /// <summary>1 while the art is still ApproachDistance above its target, 0 at the strike.</summary>
            public float ApproachRemaining => Mathf.Clamp01((Warning - Age) / ApproachDuration);
        }

        private const float FlyRadius = 12f;
        /// <summary>
        /// Seconds of invulnerability after losing a leg.
        /// </summary>
        private const float HitGrace = 1.5f;
        /// <summary>
        /// The strike hurts for StrikeTime seconds after Warning, within StrikeRadius of its
        /// position; the swatter then lingers FadeTime more.
        /// </summary>
        private const float StrikeTime = .25f, FadeTime = .55f, StrikeRadius = 59f;
        public readonly ProgressionSettings Settings = new ProgressionSettings();
        public readonly DifficultyDirector Director;
        public readonly KitchenCourse Course = new KitchenCourse();
        public readonly ArcadeProgression Events = new ArcadeProgression();
        public readonly FlyMotor Motor = new FlyMotor();
        public readonly SlingshotController Slingshot = new SlingshotController();
        public readonly List<Swatter> Swatters = new List<Swatter>();
        /// <summary>
        /// A fixed seed, made again in Reset, so every run draws the same sequence of swatter
        /// speeds.
        /// </summary>
        private System.Random random = new System.Random(4219);
        private float swatterClock;
        /// <summary>
        /// The Events.GoldenSpawns count already reported, so a new spawn is flagged in one tick
        /// only.
        /// </summary>
        private int goldenSpawnsSeen;
        /// <summary>
        /// Set by ActivateGolden and reported once as GoldenCaught on the next Tick.
        /// </summary>
        private bool goldenActivated;

        public RunState State { get; set; }
        public int Score { get; private set; }
        public int Lives { get; private set; }
        public int Stage { get; private set; }
        public int Required { get; private set; }
        public float Checkpoint { get; private set; }
        public int CheckpointScore { get; private set; }
        public float CheckpointFlash { get; private set; }
        public float GoldenRemaining { get; private set; }
        public float GoldenBlend { get; private set; }
        public float Invulnerable { get; private set; }
        public int Zone { get; private set; }
        public float ZonePulse { get; private set; }
        public float ScrollSpeed { get; private set; }
        /// <summary>
        /// For example, a multiplier of 1.5 gives a radius of 39.
        /// </summary>
        public float FoodPickupRadius => 26f * Settings.FoodPickupRadiusMultiplier;
        public string GearHint { get; private set; } = "";
        public string Reason { get; private set; } = "";
        /// <summary>
        /// True while any swatter is still before its strike; spawning waits on it.
        /// </summary>
        public bool SwatterIncoming => Swatters.Exists(w => w.Age < w.Warning);
        public Vector2 LastImpactPoint { get; private set; }
        public KitchenObject LastImpactObject { get; private set; }

        public FlySimulation()
        {
            Director = new DifficultyDirector(Settings);
            Course.Director = Director; Course.Events = Events;
        }

        public void Reset(bool play)
        {
            // Settings.Sanitize comes first because Director and Events read Settings.
            Settings.Sanitize(); Director.Reset(); Events.Reset(Settings); Course.Reset(); Slingshot.Reset(); Swatters.Clear();
            Motor.Reset(new Vector2(260f, 365f));
            random = new System.Random(4219);
            Lives = FlyBalance.MaxLives; Score = 0; Stage = 0; Required = FlyBalance.Required(Stage);
            Checkpoint = FlyBalance.CheckDistance; CheckpointScore = 0;
            CheckpointFlash = GoldenRemaining = GoldenBlend = Invulnerable = ZonePulse = swatterClock = 0f;
            ScrollSpeed = Director.BaseScroll; Zone = goldenSpawnsSeen = 0; goldenActivated = false;
            GearHint = Reason = ""; LastImpactPoint = Vector2.zero; LastImpactObject = null;
            State = play ? RunState.Play : RunState.Menu;
        }

        public void TogglePause()
        {
            if (State == RunState.Play) State = RunState.Paused;
            else if (State == RunState.Paused) State = RunState.Play;
        }

        /// <summary>Golden mode, and one lost leg back.</summary>
        public void ActivateGolden()
        {
            GoldenRemaining = Settings.GoldenDuration;
            // Lives are capped at MaxLives, so at full legs only golden mode is granted.
            Lives = Mathf.Min(FlyBalance.MaxLives, Lives + 1);
            goldenActivated = true;
        }

        public TickEvent Tick(Vector2 target, float dt)
        {
            var e = new TickEvent();
            // Outside Play, the returned event has every flag false and no state changes.
            if (State != RunState.Play) return e;
            Director.Step(dt);
            Invulnerable = Mathf.Max(0f, Invulnerable - dt);
            CheckpointFlash = Mathf.Max(0f, CheckpointFlash - dt);
            ZonePulse = Mathf.Max(0f, ZonePulse - dt);
            if (GoldenRemaining > 0f)
            {
                GoldenRemaining = Mathf.Max(0f, GoldenRemaining - dt);
                // A short grace follows golden mode.
                if (GoldenRemaining <= 0f) Invulnerable = Settings.GoldenGrace;
            }
            bool golden = GoldenRemaining > 0f;
            // Eases toward 1 in golden mode and toward 0 otherwise, with the frame-rate
            // independent factor 1 − e^(−8dt).
            GoldenBlend = Mathf.Lerp(GoldenBlend, golden ? 1f : 0f, 1f - Mathf.Exp(-dt * 8f));

            // Fields: the deepest zone of each hazard pulls toward its core.
            Vector2 outer = Vector2.zero, inner = Vector2.zero, food = Vector2.zero;
            int zone = 0;
            foreach (KitchenObject h in Course.Hazards)
            {
                float d = KitchenArtwork.HazardDistance(h, Motor.Position);
                // A unit vector toward the core, or zero when the fly sits on it. For flypaper the
                // core is the nearest point of its strip.
                Vector2 pull = d > .001f ? (KitchenArtwork.HazardCenter(h, Motor.Position) - Motor.Position) / d : Vector2.zero;
                // Each hazard adds only its deepest zone, while several hazards sum; Zone ends as
                // the deepest zone over all hazards.
                if (d < h.InnerRadius) { inner += pull * FlyBalance.InnerStrength * h.ForceScale; zone = 2; }
                else if (d < h.OuterRadius) { outer += pull * FlyBalance.OuterStrength * h.ForceScale; zone = Mathf.Max(zone, 1); }
            }
            // Pulses only when the fly goes deeper than on the last tick.
            if (zone > Zone) ZonePulse = .7f;
            Zone = zone;
            if (golden)
            {
                KitchenObject nearest = null;
                foreach (KitchenObject f in Course.Food)
                    if (nearest == null || Vector2.Distance(f.Position, Motor.Position) < Vector2.Distance(nearest.Position, Motor.Position)) nearest = f;
                // In golden mode the fly is drawn to the nearest food with GoldenAttraction times
                // the inner strength.
                if (nearest != null) food = (nearest.Position - Motor.Position).normalized * Settings.GoldenAttraction * FlyBalance.InnerStrength;
            }
            float speed = golden ? Settings.GoldenSpeed : 1f;
            // Golden speed and slingshot multiply.
            if (Slingshot.Remaining > 0f) speed *= Settings.SlingshotMultiplier;
            Motor.Step(target, outer, inner, food, dt, speed);

            // Obstacles are solid: the fly is set back on the rim and loses its speed into it.
            foreach (KitchenObject o in Course.Obstacles)
            {
                Vector2 away = Motor.Position - o.Position;
                float rim = KitchenArtwork.SolidRadius(o) + FlyRadius;
                if (away.sqrMagnitude >= rim * rim) continue;
                Vector2 n = away.sqrMagnitude > .0001f ? away.normalized : Vector2.up;
                // The fly is put on the rim along the line from the centre, or above it when it
                // sits on the centre. Only the velocity into the obstacle is cancelled, so the fly
                // slides along it.
                Motor.Position = o.Position + n * rim;
                float into = Vector2.Dot(Motor.Velocity, n);
                if (into < 0f) Motor.Velocity -= n * into;
            }
            // Top, bottom and right are clamped; there is no left clamp, because the left edge
            // ends the run below.
            if (Motor.Position.y < 108f) { Motor.Position.y = 108f; Motor.Velocity.y = Mathf.Max(0f, Motor.Velocity.y); }
            if (Motor.Position.y > 708f) { Motor.Position.y = 708f; Motor.Velocity.y = Mathf.Min(0f, Motor.Velocity.y); }
            if (Motor.Position.x > 1268f) { Motor.Position.x = 1268f; Motor.Velocity.x = Mathf.Min(0f, Motor.Velocity.x); }

            // The camera catches up with a fly ahead; the fly is carried with the kitchen.
            ScrollSpeed = Director.BaseScroll + FlyBalance.Catchup * FlyBalance.Smooth((Motor.Position.x / 1280f - FlyBalance.CatchupStart) / (1f - FlyBalance.CatchupStart));
            Director.CurrentScrollSpeed = ScrollSpeed;
            float travel = ScrollSpeed * dt;
            Course.Scroll(travel);
            // Fly and swatters shift with the course, so the fly keeps its place in the kitchen
            // and a swatter stays over the spot it aimed at.
            Motor.Position.x -= travel;
            foreach (Swatter swatter in Swatters) swatter.Position.x -= travel;
            // Being carried off the left edge ends the run whatever the lives.
            if (Motor.Position.x < 0f) { End(ref e, "Унесло за край"); return e; }

            Events.Step(this, dt);
            e.GoldenAppeared = Events.GoldenSpawns > goldenSpawnsSeen;
            goldenSpawnsSeen = Events.GoldenSpawns;
            // Reports any ActivateGolden call made since the previous tick up to this line.
            e.GoldenCaught = goldenActivated;
            goldenActivated = false;
            if (Slingshot.Step(this, dt)) e.SlingshotBoost = true;

            // Walked from the end down, so changes Replace makes at or after index i don't shift
            // the items still to visit.
            for (int i = Course.Food.Count - 1; i >= 0; i--)
            {
                KitchenObject f = Course.Food[i];
                if (Vector2.Distance(f.Position, Motor.Position) > FoodPickupRadius) continue;
                int bonus = Events.Collect(f, Settings);
                Score += f.Portions + bonus;
                e.Collected = true;
                if (bonus > 0) e.ChainCompleted = true;
                Course.Replace(i);
            }

            // While Shielded, hazards neither hit nor cost legs, though their fields still pull.
            if (!Shielded)
            {
                foreach (KitchenObject h in Course.Hazards)
                {
                    if (!KitchenArtwork.Hits(h, Motor.Position, FlyRadius)) continue;
                    Vector2 core = KitchenArtwork.HazardCenter(h, Motor.Position), n = Motor.Position - core;
                    n = n.sqrMagnitude > .0001f ? n.normalized : Vector2.left;
                    e.HitKind = h.Kind;
                    // The impact point is on the hazard body's rim; LoseLeg's grace also shields
                    // the swatter checks later in this tick.
                    LoseLeg(ref e, core + n * KitchenArtwork.HazardRadius(h), h, "Лапки кончились");
                    // Set just outside the body, its velocity turned outward.
                    Motor.Position = core + n * (KitchenArtwork.HazardRadius(h) + FlyRadius + 1f);
                    float into = Vector2.Dot(Motor.Velocity, n);
                    if (into < 0f) Motor.Velocity -= 2f * into * n;
                    // At most one hazard hit per tick.
                    break;
                }
            }
            StepSwatters(ref e, dt);
            // A death from a hazard or a swatter skips the checkpoint test.
            if (State != RunState.Play) return e;

            if (Course.Distance >= Checkpoint)
            {
                // The food gained since the last checkpoint must reach Required. For example, with
                // Required 10, CheckpointScore 30 and Score 38, the gain is 8 and the run ends.
                if (Score - CheckpointScore < Required) { End(ref e, "Мало еды к проверке"); return e; }
                Stage++; CheckpointScore = Score; Checkpoint += FlyBalance.CheckDistance; Required = FlyBalance.Required(Stage); CheckpointFlash = 2f;
            }
            GearHint = Hint(outer + inner);
            return e;
        }

        private bool Shielded => Invulnerable > 0f || (GoldenRemaining > 0f && Settings.GoldenInvulnerable);

        private string Hint(Vector2 pull)
        {
            // Course.Distance is compared with TutorialDistance × 100 here and in StepSwatters.
            if (Course.Distance < Settings.TutorialDistance * 100f) return "Скорость — клавиши 1, 2, 3";
            // The lowest gear whose thrust beats the pull, when the fly's own can't.
            if (Zone > 0 && FlyBalance.Thrust[Motor.Gear] <= pull.magnitude)
                for (int gear = Motor.Gear + 1; gear <= 3; gear++) if (FlyBalance.Thrust[gear] > pull.magnitude) return "Тянет! Включи скорость " + gear;
            return "";
        }

        private void StepSwatters(ref TickEvent e, float dt)
        {
            // None in the tutorial stretch; then one each interval, never over another's warning.
            if (Course.Distance >= Settings.TutorialDistance * 100f)
            {
                // The clock resets only on a spawn, so while a warning blocks spawning it keeps
                // growing, and the next swatter comes as soon as that warning ends.
                swatterClock += dt;
                if (swatterClock >= Settings.SwatterInterval(Course.Distance) && !SwatterIncoming)
                {
                    swatterClock = 0f;
                    Swatters.Add(CreateSwatter());
                }
            }
            for (int i = Swatters.Count - 1; i >= 0; i--)
            {
                Swatter w = Swatters[i];
                w.Age += dt;
                w.Dangerous = w.Age >= w.Warning && w.Age < w.Warning + StrikeTime;
                // Dangerous for [Warning, Warning + StrikeTime). HitGrace (1.5) outlasts that 0.25
                // s window, so one swatter costs at most one leg. The State check stops hits after
                // a death earlier in the tick.
                if (w.Dangerous && !Shielded && State == RunState.Play && Vector2.Distance(Motor.Position, w.Position) <= StrikeRadius)
                {
                    e.SwatterHit = true;
                    LoseLeg(ref e, w.Position, null, "Прихлопнули мухобойкой");
                }
                if (w.Age >= w.Lifetime) Swatters.RemoveAt(i);
            }
        }

        private Swatter CreateSwatter()
        {
            ProgressionSettings s = Settings;
            Vector2 range = s.SwatterRange(Course.Distance);
            // Drawn uniformly between the range's ends, from the seeded random.
            float multiplier = Mathf.Lerp(range.x, range.y, (float)random.NextDouble());
            // The fast share shortens the announcement and the reaction time.
            float fast = Mathf.Clamp01(multiplier - 1f);
            // It aims at where the fly is at spawn time.
            var w = new Swatter { Position = Motor.Position, SpeedMultiplier = multiplier, ApproachDistance = s.SwatterApproachDistance, ApproachSpeed = s.SwatterBaseSpeed * multiplier };
            // The approach lasts at least the time to cover ApproachDistance at ApproachSpeed.
            // Warning is at least as long, so the strike never comes before the approach ends.
            w.ApproachDuration = Mathf.Max(w.ApproachDistance / w.ApproachSpeed, Mathf.Lerp(s.SwatterMinReaction, s.SwatterFastReaction, fast));
            w.Warning = Mathf.Max(Mathf.Lerp(s.SwatterAnnouncement, s.SwatterFastAnnouncement, fast), w.ApproachDuration);
            w.Lifetime = w.Warning + StrikeTime + FadeTime;
            return w;
        }

        private void LoseLeg(ref TickEvent e, Vector2 point, KitchenObject source, string reason)
        {
            // At zero lives the run ends with the reason of the hit.
            Lives--; e.Hit = true;
            LastImpactPoint = point; LastImpactObject = source;
            Invulnerable = HitGrace;
            if (Lives <= 0) End(ref e, reason);
        }

        private void End(ref TickEvent e, string reason)
        {
            // Tick and StepSwatters check State after this to stop the rest of the tick.
            e.Died = true; State = RunState.GameOver; Reason = reason;
        }
    }
}
