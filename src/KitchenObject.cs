using UnityEngine;

namespace FlyPrototype
{
    /// <summary>
    /// One object of the course: food, hazard, obstacle or spoon. A class, because the course,
    /// the chains and the leg debris all hold the same object.
    /// </summary>
    public sealed class KitchenObject
    {
        public Vector2 Position, BasePosition;
        public KitchenItem Kind;
        /// <summary>Body radius: fruit 29, lamp 32, mug 48, plate and jar 45, food 0.</summary>
        public readonly float Radius;
        public int Portions, ChainId;
        public bool Published;
        public FoodMotion Motion;
        public float MotionAge, MotionPhase, MotionFrequency, Amplitude, RouteSpeed;
        public Vector2 PathHalfExtents;
        public bool Pulsing, MovingTrap, OnPlate;
        public int PulsePhase, SmellArt;
        public float RadiusScale = 1f, ForceScale = 1f, Brightness = 1f, BaseRadiusScale = 1f, ArtScale = 1f, TrapAmplitude;
        /// <summary>Fixed at construction from the spawn point, so an object always draws alike.</summary>
        public readonly int ArtSeed;

        public KitchenObject(float x, float y, KitchenItem kind, float radius = 0, int portions = 1)
        {
            Position = BasePosition = new Vector2(x, y);
            Kind = kind; Radius = radius; Portions = portions;
            ArtSeed = unchecked(Mathf.RoundToInt(x) * 73856093 ^ Mathf.RoundToInt(y) * 19349663 ^ (int)kind * 83492791) & 0x7fffffff;
        }

        // Zone radii are FlyBalance's local thresholds times the global radius factor; the pulse
        // shrinks them through RadiusScale, so MaxOuterRadius is the widest a zone reaches.
        public float OuterRadius => FlyBalance.OuterRadius * BaseRadiusScale * RadiusScale;
        public float InnerRadius => FlyBalance.InnerRadius * BaseRadiusScale * RadiusScale;
        public float MaxOuterRadius => FlyBalance.OuterRadius * BaseRadiusScale;
        public bool IsLight => Kind == KitchenItem.Zapper;
    }

    /// <summary>Where each kind is drawn and where its body lies.</summary>
    public static class KitchenArtwork
    {
        /// <summary>Half the flypaper's vertical core; its dead flies lie along 210 px.</summary>
        private const float BaitHalf = 85f;

        public static Rect Bounds(KitchenItem kind, Vector2 p)
        {
            switch (kind)
            {
                // The spoon's bowl (radius 17 at local y -41.5) and handle (to y 57).
                case KitchenItem.Spoon: return new Rect(p.x - 17f, p.y - 58.5f, 34f, 117f);
                case KitchenItem.Zapper: return new Rect(p.x - 40f, p.y - 48f, 80f, 96f);
                case KitchenItem.Bait: return new Rect(p.x - 32f, p.y - 120f, 64f, 240f);
                case KitchenItem.Mug: return new Rect(p.x - 62f, p.y - 54f, 124f, 108f);
                case KitchenItem.Plate: return new Rect(p.x - 50f, p.y - 50f, 100f, 100f);
                case KitchenItem.Jar: return new Rect(p.x - 48f, p.y - 48f, 96f, 96f);
                // The widest plate under the smell art: 1.95 of the 84 px footprint.
                case KitchenItem.Fruit: return new Rect(p.x - 82f, p.y - 82f, 164f, 164f);
                default: return new Rect(p.x - 26f, p.y - 26f, 52f, 52f);
            }
        }
        public static float SolidRadius(KitchenObject o) { return o.Radius; }
        public static float HazardRadius(KitchenObject h) { return h.Radius; }
        /// <summary>The nearest point of the hazard's core: flypaper is a vertical strip.</summary>
        public static Vector2 HazardCenter(KitchenObject h, Vector2 p)
        {
            if (h.Kind != KitchenItem.Bait) return h.Position;
            return new Vector2(h.Position.x, Mathf.Clamp(p.y, h.Position.y - BaitHalf, h.Position.y + BaitHalf));
        }
        public static float HazardDistance(KitchenObject h, Vector2 p) { return Vector2.Distance(p, HazardCenter(h, p)); }
        public static bool Hits(KitchenObject h, Vector2 p, float r) { return HazardDistance(h, p) <= HazardRadius(h) + r; }
    }
}
