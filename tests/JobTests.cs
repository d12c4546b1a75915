using System.Linq;
using UnityEngine;
using Xunit;
using State = FlyPrototype.FlySimulation.RunState;

namespace FlyPrototype.Tests
{
    /// <summary>One test a job, through the game as the start command runs it.</summary>
    public class JobTests
    {
        private static float[] Center(float[] r) => new[] { r[0] + r[2] / 2, r[1] + r[3] / 2 };

        [Fact]
        public void J1_StartShowsMenuHudAndSavedBest()
        {
            var play = new Play(best: 7);
            Assert.Equal("FLY — Arcade", play.Game.gameObject.name);
            foreach (string text in new[] { "FLY", "Начать", "ЕДА", "МЕТРЫ", "РЕКОРД", "ЖИЗНИ", "ВЫБРАННАЯ СКОРОСТЬ" }) play.Find(text);
            Assert.Equal(540, play.Find("07")[0]);
            Assert.True(play.Shows("Береги четыре лапки."));
            Assert.True(play.Shows("FLY/Kitchen"));
            Assert.Contains(play.Player.Sounds(), l => l.StartsWith("playing background1 "));
        }

        [Fact]
        public void J2_NewRunRestartAndBackToMenu()
        {
            var play = new Play().Started();
            Assert.Equal(State.Play, play.Run.State);
            play.Player.Frames(60);
            Assert.True(play.Run.Course.Distance > 50);
            play.Player.Key("r");
            Assert.True(play.Run.Course.Distance < 5 && play.Run.Lives == 4 && play.Run.Score == 0);
            foreach (string again in new[] { "space", "button", "menu" })
            {
                play.Player.Move(12, 400);
                Assert.True(play.Until(() => play.Run.State == State.GameOver, 900));
                if (again == "space") play.Player.Key("space");
                else play.ClickOn(again == "button" ? "Ещё полёт · R / Space" : "В меню");
                Assert.Equal(again == "menu" ? State.Menu : State.Play, play.Run.State);
            }
            play.Player.Frame();
            play.Find("Начать");
        }

        [Fact]
        public void J3_SteeringFollowsThePointerButNotOverTheHeader()
        {
            var play = new Play().Started();
            play.Run.Course.Hazards.Clear();
            play.Player.Move(700, 600);
            play.Player.Size(1600, 720);
            play.Player.Move(100, 600);
            play.Player.Move(860, 40);
            play.Player.Frames(90);
            Vector2 p = play.Game.Motor.Position;
            Assert.True(p.y > 390, "flew toward the header: " + p);
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(play.Game.Motor.Facing * Mathf.Rad2Deg, Mathf.Atan2(600 - p.y, 700 - p.x) * Mathf.Rad2Deg)) < 30);
        }

        [Fact]
        public void J4_GearsByKeyAndButton()
        {
            var play = new Play().Started();
            play.Player.Key("2");
            Assert.Equal(2, play.Game.Motor.Gear);
            play.Player.Frames(60);
            Assert.Equal(FlyBalance.Thrust[2], play.Game.Motor.Thrust.magnitude, 1);
            var sounds = play.Player.Sounds();
            Assert.Contains(sounds, l => l.StartsWith("playing background1_fast_medium"));
            Assert.Contains(sounds, l => l.StartsWith("playing fly_middle_nn volume 0.3"));
            play.ClickOn("2");
            Assert.Equal(3, play.Game.Motor.Gear);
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
            int generated = course.Generated;
            course.Hazards.Clear();
            play.Player.Key("3");
            play.Player.Move(1100, 650);
            Assert.True(play.Until(() => play.Game.Motor.Position.x > 900, 600));
            play.Player.Frame();
            Assert.True(play.Run.ScrollSpeed > play.Run.Director.BaseScroll + 50);
            Assert.True(play.Until(() => !course.Food.Contains(first), 1200));
            Assert.True(course.Generated > generated);
            play.Find(Mathf.FloorToInt(course.Distance / 100f) + " м");
        }

        [Fact]
        public void J6_FoodRaisesScoreAndSavesTheBest()
        {
            var play = new Play(best: 0).Started();
            Assert.True(play.Until(() => play.Run.Score > 0, 600));
            Assert.Contains(play.Run.Course.Food, f => Mathf.Abs(f.Position.x - 1450) < 3);
            var again = new Play(best: null);
            Assert.Equal(540, again.Find(play.Run.Score.ToString("D2"))[0]);
        }
    }
}
