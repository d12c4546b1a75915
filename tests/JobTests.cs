/*
 * Drives the whole game through the Play helper, one fact per feature. Each test boots a fresh
 * Player with a written or left-over best score, presses the start button through Started, then
 * feeds keys, pointer moves, clicks and frames. It checks the run state, the motor, the text and
 * rectangles read back from the screen, and the lines the player's audio log reports. Many tests
 * clear course lists, set distance or seek run time directly so that one feature can be reached
 * without the rest in the way. All tests share one prefs file on disk, and the assembly turns off
 * parallel test runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using State = FlyPrototype.FlySimulation.RunState;

namespace FlyPrototype.Tests
{
    /// <summary>One test a job, through the game as the start command runs it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Turns a rectangle from Play.Find, laid out x, y, w, h, into its middle point; for {10,
        /// 20, 30, 40} it gives {25, 40}.
        /// </summary>
        private static float[] Center(float[] r) => new[] { r[0] + r[2] / 2, r[1] + r[3] / 2 };

        [Fact]
        public void J1_StartShowsMenuHudAndSavedBest()
        {
            // The best of 7 is written to the prefs file before boot, so the record appears as the
            // two-digit "07" read below.
            var play = new Play(best: 7);
            Assert.Equal("FLY — Arcade", play.Game.gameObject.name);
            // Each Find asserts on its own that the text is on screen, so the loop needs no return
            // value.
            foreach (string text in new[] { "FLY", "Начать", "ЕДА", "МЕТРЫ", "РЕКОРД", "ЖИЗНИ", "ВЫБРАННАЯ СКОРОСТЬ" }) play.Find(text);
            // Pins the record's left edge at x 540, the same slot J6 reads after a real run.
            Assert.Equal(540, play.Find("07")[0]);
            Assert.True(play.Shows("Береги четыре лапки."));
            Assert.True(play.Shows("FLY/Kitchen"));
            // Background music must already be playing on the menu, before any run starts.
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("playing background1 "));
        }

        [Fact]
        public void J2_NewRunRestartAndBackToMenu()
        {
            var play = new Play().Started();
            Assert.Equal(State.Play, play.Run.State);
            // Sixty frames at the starting gear must scroll the course past 50 distance units, so
            // the restart below has something to undo.
            play.Player.Frames(60);
            Assert.True(play.Run.Course.Distance > 50);
            play.Player.Key("r");
            // Key "r" resets the run in place: distance near zero, all four legs back and no
            // score.
            Assert.True(play.Run.Course.Distance < 5 && play.Run.Lives == 4 && play.Run.Score == 0);
            // Tries each way out of game over in turn: the space key, the on-screen button, then
            // the menu button.
            foreach (string again in new[] { "space", "button", "menu" })
            {
                // A pointer at x 12 steers the fly off the left edge, which J11 shows ends the
                // run; Until gives it up to 900 frames.
                play.Player.Move(12, 400);
                Assert.True(play.Until(() => play.Run.State == State.GameOver, 900));
                if (again == "space") play.Player.Key("space");
                else play.ClickOn(again == "button" ? "Ещё полёт · R / Space" : "В меню");
                // Space and the button start a new run in Play; only the menu button goes back to
                // Menu.
                Assert.Equal(again == "menu" ? State.Menu : State.Play, play.Run.State);
            }
            // One frame lets the menu draw before Find looks for its start button.
            play.Player.Frame();
            play.Find("Начать");
        }

        [Fact]
        public void J3_SteeringFollowsThePointerButNotOverTheHeader()
        {
            var play = new Play().Started();
            // With no hazards nothing pulls the fly, so its heading comes from steering alone.
            play.Run.Course.Hazards.Clear();
            // The first aim is set at (700, 600) before the window is resized to 1600 by 720, and
            // the later moves include one to (860, 40), near the top.
            play.Player.Move(700, 600);
            play.Player.Size(1600, 720);
            play.Player.Move(100, 600);
            play.Player.Move(860, 40);
            play.Player.Frames(90);
            Vector2 p = play.Game.Motor.Position;
            // After 90 frames the fly must still be below y 390, so the pointer near the top has
            // not drawn it up there.
            Assert.True(p.y > 390, "flew toward the header: " + p);
            // DeltaAngle wraps the difference of the two headings, so 350 and 10 degrees count as
            // 20 apart; the limit is 30 degrees from the bearing to (700, 600).
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(play.Game.Motor.Facing * Mathf.Rad2Deg, Mathf.Atan2(600 - p.y, 700 - p.x) * Mathf.Rad2Deg)) < 30);
        }

        [Fact]
        public void J4_GearsByKeyAndButton()
        {
            var play = new Play().Started();
            // Number keys choose the gear directly.
            play.Player.Key("2");
            Assert.Equal(2, play.Game.Motor.Gear);
            play.Player.Frames(60);
            // Sixty frames let the thrust settle; it must equal the gear-2 table value to one
            // decimal place.
            Assert.Equal(FlyBalance.Thrust[2], play.Game.Motor.Thrust.magnitude, 1);
            var sounds = play.Player.Sounds();
            // Both the music track and the buzz loop switch with the gear.
            Assert.Contains(sounds, l => l.StartsWith("playing background1_fast_medium"));
            Assert.Contains(sounds, l => l.StartsWith("playing fly_middle_nn volume 0.3"));
            // The gear button is labelled with the current gear, and clicking it advances one: at
            // gear 2 the "2" button gives 3, and at 3 the "3" button wraps to 1.
            play.ClickOn("2");
            Assert.Equal(3, play.Game.Motor.Gear);
            // A frame between the clicks redraws the button with its new label.
            play.Player.Frame();
            play.ClickOn("3");
            Assert.Equal(1, play.Game.Motor.Gear);
        }

        [Fact]
        public void J5_KitchenScrollsLaysChunksAndCatchesUp()
        {
            var play = new Play().Started();
            var course = play.Run.Course;
            KitchenObject first = course.Food[0];
            // Counts chunks laid so far, to show below that more are laid as the course scrolls.
            int generated = course.Generated;
            course.Hazards.Clear();
            // Gear 3 and a target at (1100, 650) push the fly well to the right side.
            play.Player.Key("3");
            play.Player.Move(1100, 650);
            Assert.True(play.Until(() => play.Game.Motor.Position.x > 900, 600));
            play.Player.Frame();
            // With the fly past x 900 the scroll speed must run more than 50 above the director's
            // base, catching the course up with the fly.
            Assert.True(play.Run.ScrollSpeed > play.Run.Director.BaseScroll + 50);
            // The first food item must scroll off and leave the list within 1200 frames.
            Assert.True(play.Until(() => !course.Food.Contains(first), 1200));
            Assert.True(course.Generated > generated);
            // The metres label is distance over 100, floored: a distance of 1234 shows "12 м".
            play.Find(Mathf.FloorToInt(course.Distance / 100f) + " м");
        }

        [Fact]
        public void J6_FoodRaisesScoreAndSavesTheBest()
        {
            // Starting from a best of 0, any pickup sets a new best.
            var play = new Play(best: 0).Started();
            Assert.True(play.Until(() => play.Run.Score > 0, 600));
            Assert.Contains(play.Run.Course.Food, f => Mathf.Abs(f.Position.x - 1450) < 3);
            // A null best leaves the prefs file as the first run left it, so the new menu must
            // show that run's score in two digits at x 540.
            var again = new Play(best: null);
            Assert.Equal(540, again.Find(play.Run.Score.ToString("D2"))[0]);
        }

        /// <summary>Steers at the first fruit until the run is down to that many legs.</summary>
        private static KitchenObject FlyIntoFruit(Play play, int lives)
        {
            // Obstacles are cleared so nothing stops the fly short of the fruit.
            play.Run.Course.Obstacles.Clear();
            KitchenObject fruit = play.Run.Course.Hazards.First(h => h.Kind == KitchenItem.Fruit);
            play.Player.Key("2");
            // Aims at the fruit's current position on every pass, for at most 900 passes, stopping
            // once lives fall to the target; the fruit is returned either way.
            for (int i = 0; i < 900 && play.Run.Lives > lives; i++) play.Player.Move(fruit.Position.x, fruit.Position.y);
            return fruit;
        }

        [Fact]
        public void J7_HazardPullsAndATouchCostsALeg()
        {
            var play = new Play().Started();
            KitchenObject fruit = FlyIntoFruit(play, 3);
            // One touch costs exactly one leg and leaves zone 2 and an active shield.
            Assert.Equal(3, play.Run.Lives);
            Assert.Equal(2, play.Run.Zone);
            Assert.True(play.Run.Invulnerable > 0);
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("started leg_detach_smell"));
            // The impact point is kept relative to the fruit, because the fruit moves with the
            // course afterwards.
            Vector2 impact = play.Run.LastImpactPoint - fruit.Position;
            play.Player.Move(260, 650);
            int hidden = 0;
            // Over 40 frames the body must be hidden in 10 to 30 of them, so it blinks rather than
            // staying shown or hidden while shielded.
            for (int i = 0; i < 40; i++) { play.Player.Frame(); if (!play.Shows("FLY/Anatomy/Body")) hidden++; }
            Assert.InRange(hidden, 10, 30);
            float[] leg = Center(play.Find("FLY/Anatomy/Leg4"));
            // The detached leg is drawn within 20 of the impact point carried along with the
            // fruit.
            Assert.True(Vector2.Distance(new Vector2(leg[0], leg[1]), fruit.Position + impact) < 20);
        }

        [Fact]
        public void J8_ObstacleStopsTheFlyAtItsRim()
        {
            var play = new Play().Started();
            // Hazards are cleared so only the mug's rim acts on the fly.
            play.Run.Course.Hazards.Clear();
            KitchenObject mug = play.Run.Course.Obstacles.First(o => o.Kind == KitchenItem.Mug);
            play.Player.Key("2");
            float nearest = float.MaxValue;
            for (int i = 0; i < 400; i++)
            {
                play.Player.Move(mug.Position.x, mug.Position.y);
                nearest = Mathf.Min(nearest, Vector2.Distance(play.Game.Motor.Position, mug.Position));
            }
            // Flying straight at the mug's centre, the fly must stop between 59.5 and 61 from it,
            // never closer.
            Assert.InRange(nearest, 59.5f, 61f);
        }

        [Fact]
        public void J9_SwatterWarnsAndStrikesWhereTheFlyWas()
        {
            var play = new Play().Started();
            play.Run.Course.Hazards.Clear(); play.Run.Course.Obstacles.Clear();
            // Distance units are 100 per metre, as the labels show, so this puts the run exactly
            // at the end of the tutorial, where the swatter can appear.
            play.Run.Course.Distance = play.Run.Settings.TutorialDistance * 100f;
            Assert.True(play.Until(() => play.Run.SwatterIncoming, 900));
            play.Find("Быстрее, мухобойка!");
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("started fly_swatter volume"));
            FlySimulation.Swatter swatter = play.Run.Swatters[0];
            bool art = false;
            // Keeps aiming at the swatter until it is gone or a leg is lost, noting whether its
            // art was ever drawn.
            while (play.Run.Swatters.Contains(swatter) && play.Run.Lives == 4) { play.Player.Move(swatter.Position.x, swatter.Position.y); art |= play.Shows("FLY/Swatter"); }
            Assert.True(art);
            Assert.Equal(3, play.Run.Lives);
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("started leg_detach_swatter"));
        }

        [Fact]
        public void J10_CheckpointPassesWithEnoughFoodAndEndsWithout()
        {
            var play = new Play().Started();
            var run = play.Run;
            // A cheese placed on the fly is collected on the next frame; its last argument, 6,
            // matches the "6 / 6" checked below.
            run.Course.Food.Add(new KitchenObject(play.Game.Motor.Position.x, play.Game.Motor.Position.y, KitchenItem.Cheese, 0, 6));
            play.Player.Frame();
            play.Find("6 / 6");
            play.Find("Запас еды собран");
            // Distance set one short of the checkpoint, so the next frame crosses it.
            run.Course.Distance = run.Checkpoint - 1;
            play.Player.Frame();
            Assert.Equal(1, run.Stage);
            // Passing moves to stage 1 and raises the food needed at the next check to 9.
            Assert.Equal(9, run.Required);
            play.Find("✓ Проверка пройдена");
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("started metr_1"));
            // No food is added before the second checkpoint, so crossing it ends the run.
            run.Course.Distance = run.Checkpoint - 1;
            play.Player.Frame();
            Assert.Equal(State.GameOver, run.State);
            play.Find("Мало еды к проверке");
        }

        [Fact]
        public void J11_DeathScreenShowsReasonFoodRecordAndMetres()
        {
            var play = new Play(best: 3).Started();
            // The same off-the-left-edge exit as J2, here to read the death screen it leaves.
            play.Player.Move(12, 400);
            Assert.True(play.Until(() => play.Run.State == State.GameOver, 900));
            play.Find("Унесло за край");
            // The line joins food, record and floored metres; the record stays 3 because no food
            // was eaten.
            play.Find("Еда 0 · Рекорд 3 · " + Mathf.FloorToInt(play.Run.Course.Distance / 100f) + " м");
        }

        [Fact]
        public void J12_PauseStopsTheRunAndItsAudio()
        {
            var play = new Play().Started();
            play.Player.Frames(10);
            // Escape pauses; the distance read right after must not move over the next 30 frames.
            play.Player.Key("escape");
            float distance = play.Run.Course.Distance;
            play.Player.Frames(30);
            Assert.Equal(distance, play.Run.Course.Distance);
            play.Find("Пауза");
            // Paused, no sound line may report playing.
            Assert.DoesNotContain(play.Player.Sounds(), l => l.StartsWith("playing"));
            play.ClickOn("Продолжить · Esc");
            play.Player.Frames(5);
            Assert.True(play.Run.Course.Distance > distance);
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("playing background1_fast_light"));
            // Losing window focus pauses too, with its own message.
            play.Player.Focus(false);
            distance = play.Run.Course.Distance;
            play.Player.Frames(30);
            Assert.Equal(distance, play.Run.Course.Distance);
            play.Find("Пауза — вернись в игру");
            play.Player.Focus(true);
            // Distance grows again with no Frames call in between, straight after focus returns.
            Assert.True(play.Run.Course.Distance > distance);
        }

        [Fact]
        public void J13_StagesBringPulsesChainsMovingFoodThenCombinations()
        {
            var play = new Play().Started();
            var run = play.Run;
            var course = run.Course;
            // Each entry pairs an unlock time from the settings with a check that its feature has
            // appeared on the course.
            var intros = new (float time, System.Func<bool> shown)[]
            {
                (run.Settings.PulseUnlock, () => course.Hazards.Exists(h => h.Pulsing)),
                (run.Settings.ChainUnlock, () => course.Food.Exists(f => f.ChainId != 0)),
                (run.Settings.MovingFoodUnlock, () => course.Food.Exists(f => f.Motion != FoodMotion.None && Vector2.Distance(f.Position, f.BasePosition) > 1)),
                (run.Settings.MovingTrapUnlock, () => course.Hazards.Exists(h => h.MovingTrap)),
            };
            foreach (var intro in intros)
            {
                // Scrolling 2000 ahead clears what is near before the director jumps to the unlock
                // time.
                course.Scroll(2000);
                run.Director.Seek(intro.time);
                Assert.True(play.Until(intro.shown, 600));
            }
            // Jumps 13 seconds at a time, at most 40 times, until the director's last situation
            // reaches TimedChain; the comparison relies on the enum's order.
            for (int i = 0; i < 40 && run.Events.LastSituation < SituationKind.TimedChain; i++)
            {
                course.Scroll(2000);
                run.Director.Seek(run.Director.RunTime + 13);
                play.Player.Frames(60);
            }
            Assert.True(run.Events.LastSituation >= SituationKind.TimedChain);
            Assert.True(run.Director.DifficultyStage >= 6);
        }

        [Fact]
        public void J14_GoldenFlyCaughtGivesGoldenModeAndALegBack()
        {
            var play = new Play().Started();
            var run = play.Run;
            // A leg is lost first so the golden catch has one to give back.
            FlyIntoFruit(play, 3);
            run.Course.Hazards.Clear();
            play.Player.Move(640, 400);
            play.Player.Key("d");
            play.ClickOn("Spawn golden fly");
            // Before the debug button "5", the spawn is refused with this reason.
            play.Find("Situation: PulsePass · Locked, already active or bonus running");
            play.ClickOn("5");
            play.Player.Frame();
            play.ClickOn("Spawn golden fly");
            play.Player.Frame();
            Assert.True(play.Shows("Golden spawned offscreen"));
            ArcadeProgression.GoldenFly golden = run.Events.Golden;
            float x = golden.Position.x;
            play.Player.Frame();
            // One frame must move the golden fly left.
            Assert.True(golden.Position.x < x);
            // The golden fly is put on the motor, its base height and age reset with it, so the
            // next frame counts as a catch.
            golden.Position = play.Game.Motor.Position; golden.BaseY = golden.Position.y; golden.Age = 0;
            play.Player.Frame();
            Assert.Null(run.Events.Golden);
            // The catch restores the fourth leg.
            Assert.Equal(4, run.Lives);
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("started bonus"));
            play.Player.Frames(30);
            Assert.True(run.GoldenBlend > .9f);
            // Golden mode multiplies gear-2 thrust by the golden speed setting.
            Assert.Equal(FlyBalance.Thrust[2] * run.Settings.GoldenSpeed, play.Game.Motor.Thrust.magnitude, 1);
            Assert.True(play.Until(() => run.GoldenRemaining <= 0, 300));
            // When golden mode ends, the shield is set to the grace time; Until checks every
            // frame, so less than 0.05 s of it has run down.
            Assert.InRange(run.Invulnerable, run.Settings.GoldenGrace - .05f, run.Settings.GoldenGrace);
        }

        [Fact]
        public void J15_SlingshotOrbitLeftFastGivesABoostThenACooldown()
        {
            var play = new Play().Started();
            var run = play.Run;
            play.Player.Key("d");
            // The slingshot is off until this debug toggle turns it on.
            play.ClickOn("EnableSlingshot (experimental)");
            Assert.True(run.Settings.EnableSlingshot);
            run.Course.Hazards.Clear(); run.Course.Obstacles.Clear();
            var lamp = new KitchenObject(700, 400, KitchenItem.Zapper, 32);
            run.Course.Hazards.Add(lamp);
            // Eighty steps of 1/120 s put the fly on a circle of radius 200 around the lamp, the
            // angle rising 0.02 rad a step, 1.6 rad in all.
            for (int i = 0; i < 80; i++)
            {
                float a = i * .02f;
                play.Game.Motor.Position = lamp.Position + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 200;
                play.Game.Simulate(lamp.Position, 1f / 120);
            }
            // The fly then leaves 320 to the right at 300 per second along x, which must start the
            // boost.
            play.Game.Motor.Position = lamp.Position + new Vector2(320, 0);
            play.Game.Motor.Velocity = new Vector2(300, 0);
            play.Game.Simulate(lamp.Position, 1f / 120);
            // The boost starts at its full duration, to two decimals, on that same step.
            Assert.Equal(run.Settings.SlingshotDuration, run.Slingshot.Remaining, 2);
            play.Player.Frame();
            play.Find($"Slingshot True · boost {run.Slingshot.Remaining:F1} · cooldown {run.Slingshot.Cooldown:F1}");
            // The default gear is 1, and its thrust is multiplied by the slingshot factor while
            // boosting.
            Assert.Equal(FlyBalance.Thrust[1] * run.Settings.SlingshotMultiplier, play.Game.Motor.Thrust.magnitude, 1);
        }

        [Fact]
        public void J16_DebugPanelShowsFiguresAndAnswersItsButtons()
        {
            var play = new Play().Started();
            var director = play.Run.Director;
            play.Player.Key("d");
            // The debug panel header shows run time and stage, at 0.0 s and stage 1 here.
            Assert.True(play.Shows("FLY DEBUG · 0.0 s · stage 1"));
            play.ClickOn("3");
            // The button "3" jumps run time to the chain unlock.
            Assert.Equal(play.Run.Settings.ChainUnlock, director.RunTime, 1);
            play.Player.Frame();
            // The pulse that the unlock brought scrolls away, leaving room ahead.
            play.Run.Course.Scroll(2000);
            play.ClickOn("Spawn food chain");
            play.Player.Frame();
            Assert.True(play.Shows("Situation: FoodChain · Chain reserved ahead"));
            play.ClickOn("Spawn pulse / combination");
            play.Player.Frame();
            // Right after the chain is placed, a pulse or combination is refused.
            Assert.True(play.Shows("Locked or space occupied — retry"));
            play.Run.Course.Scroll(2000);
            play.Player.Frame();
            play.ClickOn("Spawn moving food");
            play.Player.Frame();
            Assert.True(play.Shows("Situation: MovingFood · Moving food reserved ahead"));
            play.ClickOn("Activate golden mode");
            Assert.True(play.Run.GoldenRemaining > 0);
            play.ClickOn("Show pickup circles / full routes / audio radii");
            play.Player.Frame();
            // The toggle reads "[ ]" once switched off.
            Assert.True(play.Shows("[ ] Show pickup circles"));
            play.Player.Key("d");
            Assert.False(play.Shows("FLY DEBUG"));
        }

        [Fact]
        public void J17_LiveSettingsApplyTypedNumbersSanitised()
        {
            var play = new Play().Started();
            play.Player.Key("f2");
            // Key "f2" opens the live settings panel.
            play.Find("LIVE SETTINGS · seconds / logical pixels");
            float y = play.Find("ChainMin")[1];
            // Clicks the value field at x 1100 on the ChainMin row; the y found is the row's top,
            // and 5 is added to land inside it.
            play.Player.Click(1100, y + 5);
            play.Player.Type("6");
            Assert.Equal(6, play.Run.Settings.ChainMin);
            // Text that is not a number is ignored, leaving the last value.
            play.Player.Type("six");
            Assert.Equal(6, play.Run.Settings.ChainMin);
            play.Player.Type("2");
            // A typed 2 comes out as 4.
            Assert.Equal(4, play.Run.Settings.ChainMin);
            // Typed key by key, a lone minus and a trailing point stay in the field.
            y = play.Find("PulseUnlock")[1];
            play.Player.Click(1100, y + 5);
            // Each keystroke's text stays in the field as typed, and the field line's rectangle
            // starts at x 1079 with width 120 and height 18.
            foreach (string keys in new[] { "-", "1", "1.", "1.5" }) { play.Player.Type(keys); play.Player.Frame(); Assert.Contains($"field 1079 {y} 120 18 {keys}", play.Player.Screen()); }
            // Only the complete "1.5" reaches the setting.
            Assert.Equal(1.5f, play.Run.Settings.PulseUnlock);
        }

        [Fact]
        public void J18_MusicAndBuzzFollowTheGearAndPickupsSound()
        {
            var play = new Play().Started();
            play.Player.Sounds();
            play.Player.Key("3");
            play.Player.Frames(90);
            var sounds = play.Player.Sounds();
            // Gear 3 selects the strong music track at volume 0.2 in place of the light one.
            Assert.Contains(sounds, l => l.StartsWith("playing background1_fast_strong volume 0.2"));
            Assert.DoesNotContain(sounds, l => l.StartsWith("playing background1_fast_light"));
            Assert.Contains(sounds, l => l.StartsWith("playing fly_fast_nn volume 0.3"));
            // The slow buzz is still listed as playing, but at volume 0.000.
            Assert.Contains(sounds, l => l.StartsWith("playing fly_slow_nn volume 0.000"));
            play.Run.Course.Food.Add(new KitchenObject(play.Game.Motor.Position.x, play.Game.Motor.Position.y, KitchenItem.Crumb));
            play.Player.Frame();
            sounds = play.Player.Sounds();
            Assert.Contains(sounds, l => l.StartsWith("started point"));
            // The first pickup beats a best of 0, so the record sound plays as a one-shot as well
            // as the point sound.
            Assert.Contains(sounds, l => l.StartsWith("started record1") && l.EndsWith("(one-shot)"));
        }

        [Fact]
        public void J19_LetterboxedLayoutShakesOnAHit()
        {
            var play = new Play();
            play.Player.Size(1920, 1200);
            // At 1920 by 1200 the start button is drawn at (915, 728), 675 by 72.
            Assert.Equal(new float[] { 915, 728, 675, 72 }, play.Find("Начать"));
            play.ClickOn("Начать");
            Assert.Equal(State.Play, play.Run.State);
            KitchenObject lamp = play.Run.Course.Hazards.First(h => h.IsLight);
            // Drift is how far the drawn lamp sits from the artwork bounds for its course
            // position, in x and y.
            float[] Drift() { Rect art = KitchenArtwork.Bounds(lamp.Kind, lamp.Position); float[] drawn = play.Find("FLY/Lamp"); return new[] { drawn[0] - art.x, drawn[1] - art.y }; }
            play.Player.Size(1280, 720);
            // At 1280 by 720, with no hit, the lamp sits within 1 of its bounds.
            Assert.All(Drift(), d => Assert.InRange(d, -1, 1));
            FlyIntoFruit(play, 3);
            // A hit shakes the layout, moving the lamp more than 1 on some axis.
            Assert.Contains(Drift(), d => Mathf.Abs(d) > 1);
        }
    }
}
