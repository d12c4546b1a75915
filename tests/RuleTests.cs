/*
 * Checks game rules on a bare FlySimulation stepped with Tick, with no Player or screen, along
 * with the geometry helpers in KitchenArtwork, FoodTrajectory and FoodCurves and FlyAudio's hazard
 * loop. EmptyRun gives each test a reset run with every course list empty. Each test then adds
 * only the objects it needs and places the motor by hand. Time advances in fixed steps of 1/120 s.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace FlyPrototype.Tests
{
    /// <summary>The rules that the jobs rest on, through the run as FlyGame joins it.</summary>
    public class RuleTests
    {
        private const float Step = 1f / 120f;

        /// <summary>A run in play with nothing on the course near the fly.</summary>
        private static FlySimulation EmptyRun()
        {
            var run = new FlySimulation();
            // Reset comes before clearing, so the lists emptied are the ones the reset filled.
            run.Reset(true);
            run.Course.Hazards.Clear(); run.Course.Obstacles.Clear(); run.Course.Food.Clear(); run.Course.Decorations.Clear();
            return run;
        }

        [Fact]
        public void FlypaperPullsAndHurtsAlongItsStripFruitOnlyAtItsCentre()
        {
            var bait = new KitchenObject(500, 400, KitchenItem.Bait, 29);
            var fruit = new KitchenObject(500, 400, KitchenItem.Fruit, 29);
            var p = new Vector2(530, 470);
            // Both sit at (500, 400) with radius 29; the bait measures only the 30 across in x,
            // while the fruit measures from its centre, √(30² + 70²) ≈ 76.2.
            Assert.Equal(30, KitchenArtwork.HazardDistance(bait, p), 3);
            Assert.Equal(Mathf.Sqrt(30 * 30 + 70 * 70), KitchenArtwork.HazardDistance(fruit, p), 3);
            // With a 12 radius, the bait is hit at x 540, offset 40 ≤ 29 + 12 = 41, but not at x
            // 542, offset 42; the fruit is about 89 away there.
            Assert.True(KitchenArtwork.Hits(bait, new Vector2(540, 480), 12));
            Assert.False(KitchenArtwork.Hits(bait, new Vector2(542, 480), 12));
            Assert.False(KitchenArtwork.Hits(fruit, new Vector2(540, 480), 12));
        }

        [Fact]
        public void TouchCostsALegUnlessShieldedAndTheLastLegEndsTheRun()
        {
            var run = EmptyRun();
            var fruit = new KitchenObject(0, 0, KitchenItem.Fruit, 29);
            run.Course.Hazards.Add(fruit);
            for (int legs = 3; legs >= 0; legs--)
            {
                // The fruit is put 20 to the right of the fly for each touch.
                fruit.Position = run.Motor.Position + Vector2.right * 20;
                FlySimulation.TickEvent hit = run.Tick(run.Motor.Position, Step);
                Assert.True(hit.Hit && hit.HitKind == KitchenItem.Fruit);
                Assert.Equal(legs, run.Lives);
                // The hit also pushes the fly more than 41 from the fruit.
                Assert.True(KitchenArtwork.HazardDistance(fruit, run.Motor.Position) > 41);
                if (legs == 0) break;
                fruit.Position = run.Motor.Position + Vector2.right * 20;
                // A second touch at once is ignored while shielded.
                Assert.False(run.Tick(run.Motor.Position, Step).Hit);
                fruit.Position = new Vector2(900, 600);
                // With the fruit moved away, ticks run out the shield, for at most 400 steps,
                // about 3.3 s.
                for (int i = 0; i < 400 && run.Invulnerable > 0; i++) run.Tick(run.Motor.Position, Step);
            }
            Assert.Equal(FlySimulation.RunState.GameOver, run.State);
            Assert.Equal("Лапки кончились", run.Reason);
        }

        [Fact]
        public void GearHintNamesTheGearThatPullsOut()
        {
            var run = EmptyRun();
            run.Tick(run.Motor.Position, Step);
            Assert.Equal("Скорость — клавиши 1, 2, 3", run.GearHint);
            run.Course.Distance = run.Settings.TutorialDistance * 100f;
            var lamp = new KitchenObject(run.Motor.Position.x + 200, run.Motor.Position.y, KitchenItem.Zapper, 32);
            run.Course.Hazards.Add(lamp);
            run.Tick(run.Motor.Position, Step);
            // A lamp 200 to the right, after the tutorial, puts the run in zone 1.
            Assert.Equal(1, run.Zone);
            Assert.Equal("Тянет! Включи скорость 2", run.GearHint);
            run.Motor.Gear = 2;
            run.Tick(run.Motor.Position, Step);
            // Once gear 2 is engaged the hint clears.
            Assert.Equal("", run.GearHint);
        }

        [Fact]
        public void WholeChainPaysItsBonusAndAMissedPieceCancelsIt()
        {
            // Runs once collecting every piece and once with the first piece dropped.
            foreach (bool miss in new[] { false, true })
            {
                var run = EmptyRun();
                run.Director.Seek(run.Settings.ChainUnlock);
                Assert.True(run.Events.CreateSituation(run, SituationKind.FoodChain));
                // Scrolling 800 brings the reserved chain onto the course.
                run.Course.Scroll(800);
                List<KitchenObject> chain = run.Course.Food.Where(f => f.ChainId != 0).ToList();
                // The first piece is moved behind to x −400, and a tiny scroll lets the course
                // drop it.
                if (miss) { chain[0].Position.x = chain[0].BasePosition.x = -400; run.Course.Scroll(.01f); chain.RemoveAt(0); }
                var events = new List<FlySimulation.TickEvent>();
                foreach (KitchenObject piece in chain)
                {
                    run.Motor.Position = piece.Position;
                    events.Add(run.Tick(piece.Position, Step));
                }
                Assert.All(events, e => Assert.True(e.Collected));
                // The score is one per piece, plus ChainBonus only when no piece was missed.
                Assert.Equal(chain.Count + (miss ? 0 : run.Settings.ChainBonus), run.Score);
                Assert.Equal(!miss, events.Last().ChainCompleted);
            }
        }

        [Fact]
        public void MovingFoodTravelsItsRouteAtItsRouteSpeed()
        {
            var run = EmptyRun();
            run.Director.Seek(run.Settings.MovingFoodUnlock);
            Assert.True(run.Events.CreateSituation(run, SituationKind.MovingFood));
            KitchenObject food = run.Course.Food.Single(f => f.Motion != FoodMotion.None);
            Assert.Equal(FoodMotion.Horizontal, food.Motion);
            Assert.Equal(food.RouteSpeed, FoodTrajectory.Speed(food), 2);
            // A quarter period in seconds is π/2 over the motion frequency.
            float quarter = Mathf.PI / 2 / food.MotionFrequency;
            // At age 0 the route is at its left extent, and a quarter period later it reaches the
            // centre.
            Assert.Equal(-food.PathHalfExtents.x, FoodTrajectory.Offset(food, 0).x, 2);
            Assert.Equal(0, FoodTrajectory.Offset(food, quarter).x, 2);
            // Starting just before the quarter, a 0.01 s step crosses the centre, where the
            // measured speed must match RouteSpeed within 1%.
            food.MotionAge = quarter - .005f;
            run.Events.Step(run, 0);
            Vector2 start = food.Position;
            run.Events.Step(run, .01f);
            Assert.InRange(Vector2.Distance(start, food.Position) / .01f, food.RouteSpeed * .99f, food.RouteSpeed * 1.01f);
            food.Motion = FoodMotion.Oval;
            // In oval motion the quarter point is at the top of the route.
            Assert.Equal(-food.PathHalfExtents.y, FoodTrajectory.Offset(food, quarter).y, 2);
        }

        [Fact]
        public void ChainPathsSpaceEvenlyAndBypassTheirHazard()
        {
            var s = new ProgressionSettings();
            List<Vector2> arc = FoodCurves.Samples(ChainShape.LongArc, 7, 100, s, null);
            // EqualArc resamples the arc into 7 points of equal spacing.
            List<Vector2> points = FoodCurves.EqualArc(arc, 7);
            Assert.Equal(arc[0], points[0]);
            Assert.Equal(arc.Last().x, points.Last().x, 2);
            float[] gaps = points.Zip(points.Skip(1), Vector2.Distance).ToArray();
            // Gaps may differ by less than 2% of their mean.
            Assert.True(gaps.Max() - gaps.Min() < gaps.Average() * .02f);
            Assert.True(points.Any(p => p.y < arc[0].y - 10), "the arc should bend");
            var lamp = new KitchenObject(400, 180, KitchenItem.Zapper, 32) { MovingTrap = true, TrapAmplitude = 28 };
            // Each bypass point must stay clear of the moving lamp by its outer radius plus 28
            // plus 28, and no lower than y 675.
            Assert.All(FoodCurves.Samples(ChainShape.Bypass, 9, 100, s, lamp), p =>
                Assert.True(KitchenArtwork.HazardDistance(lamp, p) >= lamp.MaxOuterRadius + 28 + 28 && p.y <= 675));
        }

        [Fact]
        public void SwatterStrikesAFlyThatStaysUnderItAndMissesOneThatFliesOff()
        {
            foreach (bool stay in new[] { true, false })
            {
                var run = EmptyRun();
                run.Course.Distance = run.Settings.TutorialDistance * 100f;
                // Ticks up to 3000 steps, 25 s, until a swatter is announced.
                for (int i = 0; i < 3000 && !run.SwatterIncoming; i++) run.Tick(run.Motor.Position, Step);
                FlySimulation.Swatter swatter = run.Swatters[0];
                // The swatter appears at the fly's position.
                Assert.Equal(run.Motor.Position, swatter.Position);
                Assert.InRange(swatter.SpeedMultiplier, run.Settings.SwatterSpeed50Min, run.Settings.SwatterSpeed50Max);
                // Gear 1 under the swatter against gear 3 aimed 300 below it.
                run.Motor.Gear = stay ? 1 : 3;
                bool hit = false, dangerous = false;
                for (int i = 0; i < 600 && run.Swatters.Contains(swatter); i++)
                {
                    FlySimulation.TickEvent e = run.Tick(stay ? swatter.Position : swatter.Position + new Vector2(0, 300), Step);
                    hit |= e.SwatterHit;
                    dangerous |= swatter.Dangerous;
                }
                Assert.True(dangerous);
                Assert.Equal(stay, hit);
                Assert.Equal(stay ? 3 : 4, run.Lives);
                // Lifetime is the warning time plus 0.8, to three decimals.
                Assert.Equal(swatter.Warning + .8f, swatter.Lifetime, 3);
            }
        }

        [Fact]
        public void HazardLoopGrowsNearALampAndFadesAway()
        {
            var run = EmptyRun();
            var audio = new FlyAudio();
            var host = new GameObject("host");
            audio.Load(host);
            var lamp = new KitchenObject(700, 400, KitchenItem.Zapper, 32);
            run.Course.Hazards.Add(lamp);
            // The loop is found by its object names under the host.
            AudioSource loop = host.transform.Find("FLY Audio").Find("Hazard 0").GetComponent<AudioSource>();
            float Volume(float distance)
            {
                // Runs 120 syncs at 1/60 s, 2 s in all, at a fixed distance from the lamp; a
                // stopped loop counts as volume 0.
                for (int i = 0; i < 120; i++) { run.Motor.Position = lamp.Position + Vector2.right * distance; audio.Sync(run, true, 1f / 60); }
                return loop.isPlaying ? loop.volume : 0f;
            }
            float far = Volume(300), near = Volume(100);
            // Near volume is HazardVolume × (1 − 100 / 350), about 0.714 of full, since 280 × 1.25
            // = 350.
            Assert.Equal(run.Settings.HazardVolume * (1 - 100 / (280 * 1.25f)), near, 3);
            Assert.True(far > 0 && near > far);
            Assert.Equal("hazard_light_loop", loop.clip.name);
            // At 600 the fly is beyond 350, so the loop is silent.
            Assert.Equal(0, Volume(600));
        }
    }
}
