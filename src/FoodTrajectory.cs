using System.Collections.Generic;
using UnityEngine;

namespace FlyPrototype
{
    /// <summary>Routes of moving food about its BasePosition, the route's centre.</summary>
    public static class FoodTrajectory
    {
        /// <summary>
        /// One period is 2π / MotionFrequency; a phase of π starts Horizontal food at its left end.
        /// </summary>
        public static Vector2 Offset(KitchenObject food, float t)
        {
            float phase = food.MotionPhase + t * food.MotionFrequency;
            Vector2 half = food.PathHalfExtents;
            float c = Mathf.Cos(phase);
            switch (food.Motion)
            {
                case FoodMotion.Horizontal: return new Vector2(half.x * c, 0f);
                case FoodMotion.Vertical: return new Vector2(0f, half.y * c);
                case FoodMotion.Diagonal: return new Vector2(half.x * c, half.y * c);
                case FoodMotion.Oval: return new Vector2(half.x * c, half.y * Mathf.Sin(phase));
                default: return Vector2.zero;
            }
        }
        public static Vector2 Extents(KitchenObject food)
        {
            Vector2 half = food.PathHalfExtents;
            switch (food.Motion)
            {
                case FoodMotion.Horizontal: return new Vector2(half.x, 0f);
                case FoodMotion.Vertical: return new Vector2(0f, half.y);
                case FoodMotion.Diagonal: case FoodMotion.Oval: return half;
                default: return Vector2.zero;
            }
        }
        /// <summary>The fastest speed along the route, as CreateSituation sets MotionFrequency.</summary>
        public static float Speed(KitchenObject food)
        {
            Vector2 e = Extents(food);
            return food.MotionFrequency * (food.Motion == FoodMotion.Diagonal ? e.magnitude : Mathf.Max(e.x, e.y));
        }
    }

    /// <summary>Paths of food chains inside the band 130 to 675 that Safe allows.</summary>
    public static class FoodCurves
    {
        private const float Middle = 402.5f;

        public static List<Vector2> Samples(ChainShape shape, int length, float startX, ProgressionSettings s, KitchenObject hazard)
        {
            float span = Mathf.Max(1, length - 1) * s.ChainSpacing;
            // Bend of each shape per unit amplitude: the amplitude is lowered until no bend is
            // tighter than ChainMinTurnRadius (curvature never exceeds |y''|).
            float cycles = shape == ChainShape.Snake ? s.ChainSnakeCycles : s.ChainWaveCycles;
            float bend = shape == ChainShape.S ? 12f : shape == ChainShape.LongArc ? 2f * Mathf.PI * Mathf.PI : 4f * Mathf.PI * Mathf.PI * cycles * cycles;
            float amplitude = Mathf.Min(s.ChainWaveAmplitude, span * span / (s.ChainMinTurnRadius * bend));
            // The bypass keeps past the set-piece's hazard by more than Safe's clearance.
            float clearance = hazard == null ? 0f : hazard.MaxOuterRadius + 28f + (hazard.MovingTrap ? hazard.TrapAmplitude : 0f) + 12f;
            var samples = new List<Vector2>();
            int count = Mathf.Max(1, length - 1) * 8;
            for (int i = 0; i <= count; i++)
            {
                float u = i / (float)count, x = startX + u * span, y;
                switch (shape)
                {
                    case ChainShape.S: y = Middle + amplitude * (1f - 2f * FlyBalance.Smooth(u)); break;
                    case ChainShape.LongArc: y = Middle + amplitude * (1f - 2f * Mathf.Sin(u * Mathf.PI)); break;
                    // Round the hazard on the arc of the clearance, back to the middle at both ends.
                    case ChainShape.Bypass: y = Mathf.Max(Middle, hazard.Position.y + Mathf.Sqrt(Mathf.Max(0f, clearance * clearance - (x - hazard.Position.x) * (x - hazard.Position.x)))); break;
                    default: y = Middle + amplitude * Mathf.Sin(u * cycles * 2f * Mathf.PI); break;
                }
                samples.Add(new Vector2(x, Mathf.Min(y, 674f)));
            }
            return samples;
        }

        /// <summary>Points equally spaced along the path's arc, from its start to its end.</summary>
        public static List<Vector2> EqualArc(List<Vector2> samples, int length)
        {
            var along = new float[samples.Count];
            for (int i = 1; i < samples.Count; i++) along[i] = along[i - 1] + Vector2.Distance(samples[i - 1], samples[i]);
            var points = new List<Vector2>();
            int segment = 1;
            for (int k = 0; k < length; k++)
            {
                float target = along[along.Length - 1] * k / (length - 1);
                while (segment < samples.Count - 1 && along[segment] < target) segment++;
                points.Add(Vector2.Lerp(samples[segment - 1], samples[segment], (target - along[segment - 1]) / (along[segment] - along[segment - 1])));
            }
            return points;
        }
    }
}
