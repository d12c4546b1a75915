using System;
using System.IO;
using System.Linq;
using FlyPlayer;
using FlyPrototype;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlyPrototype.Tests
{
    /// <summary>The game started as the start command starts it, with the screen read back.</summary>
    internal sealed class Play
    {
        public readonly Player Player;
        public readonly FlyGame Game;
        public FlySimulation Run => Game.Run;

        /// <summary>Starts with that saved best, or with the prefs file as the last run left it.</summary>
        public Play(int? best = 0)
        {
            if (best != null) File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"), "FLY.arcade.best=" + best + "\n");
            Player = new Player();
            Player.Boot(typeof(FlyGame).Assembly);
            Player.Frames(2);
            Game = UnityEngine.Object.FindAnyObjectByType<FlyGame>();
        }

        /// <summary>The screen rectangle of the first line drawn with that text: x, y, w, h.</summary>
        public float[] Find(string text)
        {
            string line = Player.Screen().FirstOrDefault(l => l.EndsWith(" " + text));
            Assert.True(line != null, "not on screen: " + text);
            return line.Split(' ').Skip(1).Take(4).Select(float.Parse).ToArray();
        }
        public bool Shows(string text) => Player.Screen().Any(l => l.Contains(text));
        /// <summary>Clicks the middle of the button or toggle drawn with that text.</summary>
        public void ClickOn(string text)
        {
            string line = Player.Screen().FirstOrDefault(l => (l.StartsWith("button ") && l.EndsWith(" " + text)) || (l.StartsWith("toggle ") && l.EndsWith("] " + text)));
            Assert.True(line != null, "no button: " + text);
            float[] r = line.Split(' ').Skip(1).Take(4).Select(float.Parse).ToArray();
            Player.Click(r[0] + r[2] / 2, r[1] + r[3] / 2);
        }
        public Play Started() { ClickOn("Начать"); return this; }
        /// <summary>Frames until the condition holds, at most the given count.</summary>
        public bool Until(Func<bool> condition, int frames)
        {
            for (int i = 0; i < frames && !condition(); i++) Player.Frame();
            return condition();
        }
    }
}
