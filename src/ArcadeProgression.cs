/*
 * Schedules and builds the timed gameplay situations of a run (pulsing hazards, collectible
 * chains, moving food and their combinations) and the golden fly. Step is the per-frame entry: it
 * animates pulsing and moving objects, prunes finished chains, picks and creates at most one
 * situation when the gap and retry timers allow, and moves, catches or rolls the golden fly.
 * Situations are placed ahead of the player inside reserved x-ranges that Scroll shifts back each
 * frame. CreateSituation snapshots the course lists and rolls them back if any placement check
 * fails. Collect and Miss turn food pickups into chain bonuses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlyPrototype
{
    public sealed class ArcadeProgression
    {
        /// <summary>
        /// Chain progress keyed by the ChainId stamped on crumbs; entries are removed in Step once
        /// no food with that id is left on the course.
        /// </summary>
        public readonly Dictionary<int, ChainProgress> Chains = new Dictionary<int, ChainProgress>();
        /// <summary>
        /// Each entry holds a reserved x-range as (start, end) in x and y, in the same moving
        /// coordinates that Scroll shifts.
        /// </summary>
        private readonly List<Vector2> reservations = new List<Vector2>();
        /// <summary>
        /// Fixed seed, and Reset reseeds it, so the same sequence of calls gives the same choices
        /// in every run.
        /// </summary>
        private System.Random random = new System.Random(6187);
        /// <summary>
        /// nextPulse, nextChain and nextMoving are run times before which that kind gets zero
        /// weight in the random pick; lastSituation is the run time of the last successful
        /// situation.
        /// </summary>
        private float nextPulse, nextChain, nextMoving, lastSituation;
        private int chainSerial, movingSerial, chainShape;
        /// <summary>
        /// Each flag is set after the first successful situation of its kind; until then that kind
        /// is forced ahead of the random pick.
        /// </summary>
        private bool pulseIntroduced, chainIntroduced, movingIntroduced;
        private float retryAt;
        private bool runningIntroduced;
        public GoldenFly Golden { get; private set; }
        public float NextGoldenAttempt { get; private set; }
        public float LastGoldenSpawn { get; private set; }
        public SituationKind LastSituation { get; private set; }
        public int GoldenSpawns { get; private set; }

        /// <summary>
        /// Must run before a new run: it clears chains, reservations and the golden fly and sets
        /// every timer from the settings.
        /// </summary>
        public void Reset(ProgressionSettings s)
        {
            random = new System.Random(6187);
            Chains.Clear();
            reservations.Clear();
            Golden = null;
            GoldenSpawns = 0;
            chainSerial = movingSerial = chainShape = 0;
            pulseIntroduced = chainIntroduced = movingIntroduced = runningIntroduced = false;
            retryAt = 0f;
            nextPulse = s.PulseUnlock;
            nextChain = s.ChainUnlock;
            nextMoving = s.MovingFoodUnlock;
            // -20 puts the last situation more than 12 seconds in the past, so the first check
            // passes immediately.
            lastSituation = -20f;
            NextGoldenAttempt = s.GoldenUnlock + Range(s.GoldenFirstMin, s.GoldenFirstMax);
            LastGoldenSpawn = -1000f;
        }

        private float Range(float a, float b) { return a + (b - a) * (float)random.NextDouble(); }
        /// <summary>
        /// Both ends are inclusive: a reservation of (1400, 2200) covers x = 1400 and x = 2200.
        /// </summary>
        public bool Reserved(float x) { return reservations.Exists(r => x >= r.x && x <= r.y); }

        /// <summary>
        /// Objects that CanReplaceAhead allows and whose bounds overlap [start, end] are removed,
        /// clearing room for the situation about to be placed.
        /// </summary>
        private void Reserve(FlySimulation run, float start, float end)
        {
            reservations.Add(new Vector2(start, end));
            run.Course.Hazards.RemoveAll(h => ObjectVisibility.CanReplaceAhead(h) && ObjectVisibility.Bounds(h).xMax >= start && ObjectVisibility.Bounds(h).xMin <= end);
            run.Course.Obstacles.RemoveAll(h => ObjectVisibility.CanReplaceAhead(h) && ObjectVisibility.Bounds(h).xMax >= start && ObjectVisibility.Bounds(h).xMin <= end);
            run.Course.Decorations.RemoveAll(h => ObjectVisibility.CanReplaceAhead(h) && ObjectVisibility.Bounds(h).xMax >= start && ObjectVisibility.Bounds(h).xMin <= end);
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not skip entries; a range is dropped once its end
        /// has scrolled below -500.
        /// </summary>
        public void Scroll(float travel)
        {
            for (int i = reservations.Count - 1; i >= 0; i--)
            {
                var value = reservations[i] - Vector2.one * travel;
                if (value.y < -500f) reservations.RemoveAt(i); else reservations[i] = value;
            }
        }

        /// <summary>
        /// Order matters: objects move first, then the course is marked published, then stale
        /// chains are pruned before any new situation or golden fly is handled.
        /// </summary>
        public void Step(FlySimulation run, float dt)
        {
            var d = run.Director;
            var s = run.Settings;
            float t = d.RunTime;
            foreach (var hazard in run.Course.Hazards)
            {
                TrapPulse.Update(hazard, dt, s);
                // A moving trap oscillates vertically around BasePosition, using the same
                // MotionAge that TrapPulse.Update has just advanced.
                if (hazard.MovingTrap) hazard.Position = hazard.BasePosition + new Vector2(0f, Mathf.Sin(hazard.MotionAge * s.TrapFrequency) * hazard.TrapAmplitude);
            }
            foreach (var food in run.Course.Food)
                if (food.Motion != FoodMotion.None)
                {
                    food.MotionAge += dt;
                    food.Position = food.BasePosition + FoodTrajectory.Offset(food, food.MotionAge);
                }
            run.Course.MarkPublished();
            // Iterates over a copy of the keys because removing from a Dictionary while
            // enumerating it throws.
            foreach (int id in new List<int>(Chains.Keys)) if (!run.Course.Food.Exists(f => f.ChainId == id)) Chains.Remove(id);

            // A new situation needs at least 12 seconds since the last success and must be past
            // the one-second retry delay set after a failure.
            if (t - lastSituation >= 12f && t >= retryAt)
            {
                SituationKind? pick = null;
                // Unintroduced kinds are forced in unlock order; otherwise, if any unintroduced
                // kind unlocks within the next 12 seconds, nothing is picked so that introduction
                // is not crowded out.
                if (d.PulseAvailable && !pulseIntroduced) pick = SituationKind.PulsePass;
                else if (d.ChainAvailable && !chainIntroduced) pick = SituationKind.FoodChain;
                else if (d.MovingAvailable && !movingIntroduced) pick = SituationKind.MovingFood;
                else if (d.RunTime >= s.MovingTrapUnlock && !runningIntroduced) pick = SituationKind.RunningLight;
                else if (!((!chainIntroduced && s.ChainUnlock - t < 12f && s.ChainUnlock > t) || (!movingIntroduced && s.MovingFoodUnlock - t < 12f && s.MovingFoodUnlock > t) || (!runningIntroduced && s.MovingTrapUnlock - t < 12f && s.MovingTrapUnlock > t)))
                {
                    float wPulse = t >= nextPulse ? d.PulseChance : 0f;
                    float wChain = t >= nextChain ? d.ChainChance : 0f;
                    float wMoving = t >= nextMoving ? d.MovingChance : 0f;
                    float total = wPulse + wChain + wMoving;
                    // The 0.001 floor keeps the range non-empty; pick is only set when some weight
                    // is positive. Example: weights 0.5, 0.3, 0.2 and roll 0.6 gives FoodChain.
                    float roll = Range(0f, Mathf.Max(total, 0.001f));
                    if (total > 0f) pick = roll < wPulse ? SituationKind.PulsePass : roll < wPulse + wChain ? SituationKind.FoodChain : SituationKind.MovingFood;
                }
                if (pick != null)
                {
                    bool succeeded = CreateSituation(run, pick.Value);
                    if (pick.Value == SituationKind.RunningLight && succeeded) runningIntroduced = true;
                    // Mathf.Lerp clamps Intensity to 0..1, so the interval shrinks by at most the
                    // divisor: a 30-second PulseInterval at full intensity becomes about 22.2
                    // seconds.
                    if (pick == SituationKind.PulsePass && succeeded) { pulseIntroduced = true; nextPulse = t + s.PulseInterval / Mathf.Lerp(1f, 1.35f, d.Intensity); }
                    if (pick == SituationKind.FoodChain && succeeded) { chainIntroduced = true; nextChain = t + s.ChainInterval / Mathf.Lerp(1f, 1.3f, d.Intensity); }
                    if (pick == SituationKind.MovingFood && succeeded) { movingIntroduced = true; nextMoving = t + s.MovingFoodInterval / Mathf.Lerp(1f, 1.3f, d.Intensity); }
                    // A failed creation does not touch lastSituation, so only the one-second retry
                    // delay holds the next attempt.
                    if (!succeeded) retryAt = t + 1f;
                }
            }

            if (Golden != null)
            {
                Golden.Age += dt;
                // The fly moves left at GoldenScreenSpeed and bobs 28 units above and below BaseY.
                Golden.Position = new Vector2(Golden.Position.x - s.GoldenScreenSpeed * dt, Golden.BaseY + Mathf.Sin(Golden.Age * 1.5f) * 28f);
                // It is dropped once past x = -35; reaching it within GoldenCatchRadius starts the
                // golden effect on the run.
                if (Golden.Position.x < -35f) Golden = null;
                else if (Vector2.Distance(run.Motor.Position, Golden.Position) < s.GoldenCatchRadius) { Golden = null; run.ActivateGolden(); }
            }
            if (t >= NextGoldenAttempt)
            {
                // The next attempt is scheduled every time, whether or not a fly spawns.
                NextGoldenAttempt = t + Range(s.GoldenAttemptMin, s.GoldenAttemptMax);
                if (d.GoldenAvailable && Golden == null && run.GoldenRemaining <= 0f && t - LastGoldenSpawn >= s.GoldenMinInterval)
                {
                    // Four or more lives use ChanceFour, three ChanceThree, two ChanceTwo, and
                    // anything lower ChanceOne.
                    float chance = run.Lives >= 4 ? s.ChanceFour : run.Lives == 3 ? s.ChanceThree : run.Lives == 2 ? s.ChanceTwo : s.ChanceOne;
                    if (random.NextDouble() < chance) SpawnGolden(run);
                }
            }
        }

        /// <summary>
        /// Checks the same guards as Step except the minimum interval, spawning at x = 1315 with a
        /// random height between 270 and 530.
        /// </summary>
        public bool SpawnGolden(FlySimulation run)
        {
            if (Golden != null || run.GoldenRemaining > 0f || !run.Director.GoldenAvailable) return false;
            float y = Range(270f, 530f);
            Golden = new GoldenFly { Position = new Vector2(1315f, y), BaseY = y };
            LastGoldenSpawn = run.Director.RunTime;
            GoldenSpawns++;
            return true;
        }

        /// <summary>
        /// Returns the bonus only for the pickup that completes the chain. With Total 5, the fifth
        /// crumb returns ChainBonus; later calls return 0 because Awarded is set.
        /// </summary>
        public int Collect(KitchenObject food, ProgressionSettings s)
        {
            if (food.ChainId == 0 || !Chains.TryGetValue(food.ChainId, out ChainProgress chain) || chain.Failed || chain.Awarded) return 0;
            chain.Collected++;
            if (chain.Collected != chain.Total) return 0;
            chain.Awarded = true;
            return s.ChainBonus;
        }
        /// <summary>
        /// A failed chain can still be collected but never pays a bonus.
        /// </summary>
        public void Miss(KitchenObject food) { if (food.ChainId != 0 && Chains.TryGetValue(food.ChainId, out ChainProgress chain)) chain.Failed = true; }

        /// <summary>
        /// Rejects points outside the 130..675 band widened by sweep, or too near a hazard (outer
        /// or inner field plus trap travel and a 28 margin), an obstacle or a decoration. Example:
        /// y = 140 with sweep 20 fails at 120.
        /// </summary>
        private bool Safe(FlySimulation run, Vector2 p, float sweep = 0f, bool outsideFields = true)
        {
            if (p.y - sweep < 130f || p.y + sweep > 675f) return false;
            foreach (var h in run.Course.Hazards) if (KitchenArtwork.HazardDistance(h, p) < (outsideFields ? h.MaxOuterRadius : FlyBalance.InnerRadius * h.BaseRadiusScale) + (h.MovingTrap ? h.TrapAmplitude : 0f) + sweep + 28f) return false;
            foreach (var o in run.Course.Obstacles) if (Vector2.Distance(o.Position, p) < KitchenArtwork.SolidRadius(o) + sweep + 30f) return false;
            foreach (var deco in run.Course.Decorations) if (KitchenCourse.SpoonOverlaps(deco, p, 30f + sweep)) return false;
            return true;
        }

        public bool CreateSituation(FlySimulation run, SituationKind kind)
        {
            var d = run.Director;
            var s = run.Settings;
            // Requested base kinds must be unlocked by the director.
            if ((kind == SituationKind.PulsePass && !d.PulseAvailable) || (kind == SituationKind.FoodChain && !d.ChainAvailable) || (kind == SituationKind.MovingFood && !d.MovingAvailable)) return false;
            // Every kind ordered at or after TimedChain counts as a combination and needs
            // Combinations enabled.
            if (kind >= SituationKind.TimedChain && !d.Combinations) return false;
            if (kind == SituationKind.RunningLight && d.RunTime < s.MovingTrapUnlock) return false;
            // Placement starts at 1450 or 180 past the farthest reservation end; a reservation
            // ending at 1750 gives 1930, which exceeds 1900 and aborts.
            float start = 1450f;
            foreach (var r in reservations) start = Mathf.Max(start, r.y + 180f);
            if (start > 1900f) return false;
            if (d.Combinations)
            {
                // With combinations enabled, base kinds may be upgraded: a pulse can become
                // RunningLight, TimedChain or TwinLights, a chain DangerousArc and moving food
                // Intercept.
                if (kind == SituationKind.PulsePass && random.NextDouble() < .45) kind = d.RunTime >= s.MovingTrapUnlock && random.NextDouble() < .45 ? SituationKind.RunningLight : SituationKind.TimedChain;
                else if (kind == SituationKind.PulsePass && d.RunTime >= s.ComboUnlock && random.NextDouble() < .18) kind = SituationKind.TwinLights;
                else if (kind == SituationKind.FoodChain && d.RunTime >= s.MovingTrapUnlock && random.NextDouble() < .40) kind = SituationKind.DangerousArc;
                else if (kind == SituationKind.MovingFood && random.NextDouble() < .5) kind = SituationKind.Intercept;
            }
            run.Course.MarkPublished();
            // Copies taken before any change so the finally block can restore the lists exactly.
            var oldHazards = new List<KitchenObject>(run.Course.Hazards);
            var oldObstacles = new List<KitchenObject>(run.Course.Obstacles);
            var oldDecorations = new List<KitchenObject>(run.Course.Decorations);
            int oldReservations = reservations.Count;
            bool succeeded = false;
            // Every return false below ends in the finally block, which undoes removed objects,
            // added hazards and added reservations.
            try
            {
            bool makesPulse = kind == SituationKind.PulsePass || kind == SituationKind.TimedChain || kind == SituationKind.RunningLight || kind == SituationKind.TwinLights;
            bool isChain = kind == SituationKind.FoodChain || kind == SituationKind.TimedChain || kind == SituationKind.DangerousArc;
            bool isMoving = kind == SituationKind.MovingFood || kind == SituationKind.Intercept;
            // Course distance divided by 100 is treated as metres; short courses cap chains at
            // six. Next excludes its upper bound, so the +1 makes it inclusive: ChainMin 3,
            // ChainMax 8 on a short course gives 3 to 6.
            int requestedBaseLength = run.Course.Distance / 100f < s.ChainLongDistance ? Mathf.Min(6, s.ChainMax) : s.ChainMax;
            int length = random.Next(s.ChainMin, Mathf.Max(s.ChainMin, requestedBaseLength) + 1);
            float widestPulse = FlyBalance.OuterRadius * s.RadiusAt(run.Course.Distance) * 2f + 130f;
            // Chain example: five crumbs at 120 spacing give 4 × 120 + 140 = 620, which is also
            // the minimum span.
            float span = isMoving ? Mathf.Max(1100f, s.MovingFoodPathWidth + 400f) : kind == SituationKind.TwinLights ? widestPulse + 600f : Mathf.Max(620f, (length - 1) * s.ChainSpacing + 140f);
            // The reservation adds 90 before and 180 after the span as margin.
            Reserve(run, start - 90f, start + span + 180f);
            KitchenObject hazard = null;
            if (makesPulse || kind == SituationKind.Intercept || kind == SituationKind.DangerousArc)
            {
                // Intercept hazards sit 1100 ahead so moving food reaches them; others sit 300
                // ahead, all at height 180.
                hazard = run.Course.CreateHazard(start + (isMoving ? 1100 : 300), 180f, makesPulse ? KitchenItem.Zapper : KitchenItem.Fruit, 32f);
                hazard.Pulsing = makesPulse;
                hazard.MovingTrap = kind == SituationKind.RunningLight;
                hazard.TrapAmplitude = s.TrapAmplitude;
                // Before moving food unlocks, pulses start at age 0; afterwards their phase is
                // randomised over six seconds.
                hazard.MotionAge = d.RunTime < s.MovingFoodUnlock ? 0f : Range(0f, 6f);
                run.Course.Hazards.Add(hazard);
                if (kind == SituationKind.TwinLights)
                {
                    var twin = run.Course.CreateHazard(start + 300f + widestPulse, 180f, KitchenItem.Zapper, 32f);
                    // Starting the twin at age 3 puts its pulse out of step with the first hazard.
                    twin.Pulsing = true; twin.MotionAge = 3f;
                    run.Course.Hazards.Add(twin);
                }
                // Rejects a hazard whose inner radius, plus trap travel, reaches past y = 650.
                if (hazard.Position.y + hazard.InnerRadius + (hazard.MovingTrap ? hazard.TrapAmplitude : 0f) > 650f) return false;
            }

            var collection = new List<KitchenObject>();
            if (isChain)
            {
                float metres = run.Course.Distance / 100f;
                // Below 50 metres shapes alternate between the first two; below 100 they cycle
                // through three values, then four. chainShape advances only on success.
                ChainShape shape = metres < 50f
                    ? (chainShape % 2 == 0 ? ChainShape.Wave : ChainShape.S)
                    : metres < 100f
                        ? (ChainShape)(chainShape % 3) : (ChainShape)(chainShape % 4);
                if (hazard != null) shape = ChainShape.Bypass;
                var samples = FoodCurves.Samples(shape, length, start + 40f, s, hazard);
                // A single unsafe sample aborts the whole situation.
                foreach (var p in samples) if (!Safe(run, p)) return false;
                var equal = FoodCurves.EqualArc(samples, length);
                int id = chainSerial + 1;
                foreach (var p in equal) collection.Add(new KitchenObject(p.x, p.y, KitchenItem.Crumb, 0, 1) { ChainId = id });
            }
            else if (isMoving)
            {
                // A positive MovingFoodMovementType fixes the route; otherwise routes cycle 1 and
                // 2 before ComboUnlock and 1 to 4 after.
                int routeType = s.MovingFoodMovementType > 0 ? s.MovingFoodMovementType : 1 + movingSerial % (d.RunTime < s.ComboUnlock ? 2 : 4);
                FoodMotion motion = routeType == 2 ? FoodMotion.Vertical : routeType == 3 ? FoodMotion.Diagonal : routeType == 1 ? FoodMotion.Horizontal : FoodMotion.Oval;
                var half = new Vector2(s.MovingFoodPathWidth * .5f, s.MovingFoodPathHeight * .5f);
                // Horizontal routes ride at y = 610, others centre on 408; non-vertical routes
                // shift right by half the width so the path starts past start.
                var anchor = new Vector2(start + 40 + (motion==FoodMotion.Vertical?0:half.x), motion==FoodMotion.Horizontal?610:408);
                float routeSpeed = d.RunTime < s.ComboUnlock ? s.MovingFoodSpeed : d.RunTime < s.EndlessUnlock ? s.MovingFoodMediumSpeed : s.MovingFoodFastSpeed;
                var cargo = new KitchenObject(anchor.x, anchor.y, KitchenItem.Berry, 0, run.Course.FoodPortions(anchor.x + run.Course.Distance)) { Motion = motion, BasePosition = anchor, PathHalfExtents = half, Amplitude = half.magnitude, MotionPhase = Mathf.PI, RouteSpeed = routeSpeed };
                var ext = FoodTrajectory.Extents(cargo);
                // Dividing speed by the largest extent (diagonal length for diagonal routes) keeps
                // travel speed roughly RouteSpeed.
                cargo.MotionFrequency = routeSpeed / (motion == FoodMotion.Diagonal ? ext.magnitude : Mathf.Max(ext.x, ext.y));
                const int routeSamples = 128;
                // Checks 129 points over times 0 to 2π / MotionFrequency; one unsafe point aborts.
                for (int i=0;i<=routeSamples;i++){var p=anchor+FoodTrajectory.Offset(cargo,i*Mathf.PI*2/(routeSamples*cargo.MotionFrequency));if(!Safe(run,p))return false;}
                cargo.Position = anchor + FoodTrajectory.Offset(cargo,0);
                collection.Add(cargo);
            }
            else if (makesPulse)
            {
                // A single cheese reward near the lower edge, 280 past start.
                var cheese = new Vector2(start + 280f, 640f);
                if (!Safe(run, cheese)) return false;
                collection.Add(new KitchenObject(cheese.x, cheese.y, KitchenItem.Cheese));
            }
            // Total is the number of crumbs actually placed by EqualArc.
            if (isChain) { chainSerial++; chainShape++; Chains[chainSerial] = new ChainProgress { Id = chainSerial, Total = collection.Count }; }
            if (isMoving) movingSerial++;
            run.Course.Food.AddRange(collection);
            run.Course.EnsureFoodSafety();
            LastSituation = kind;
            // Recorded only on success; Step uses it for the 12-second gap.
            lastSituation = d.RunTime;
            succeeded = true;
            return true;
            }
            finally
            {
                // On failure the course and reservations return to their state on entry.
                if (!succeeded)
                {
                    run.Course.Hazards.Clear(); run.Course.Hazards.AddRange(oldHazards);
                    run.Course.Obstacles.Clear(); run.Course.Obstacles.AddRange(oldObstacles);
                    run.Course.Decorations.Clear(); run.Course.Decorations.AddRange(oldDecorations);
                    if (reservations.Count > oldReservations) reservations.RemoveRange(oldReservations, reservations.Count - oldReservations);
                }
            }
        }

        /// <summary>
        /// Position, sine-wave age and bob centre height of the single golden fly that Step moves.
        /// </summary>
        public sealed class GoldenFly
        {
            public Vector2 Position;
            public float Age;
            public float BaseY;
        }
    }
}
