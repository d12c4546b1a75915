/*
 * Drives a fly sprite built from nine textures: a body, two wings and six leg images, of which
 * four are used. Step reads a FlySimulation each frame and eases speed, turn, slip and lean toward
 * targets. Those values drive wing and leg angles. Step also keeps the attached legs matched to
 * the run's lives, turning each lost leg into debris that arcs toward the last impact point. Load
 * must run before drawing. Draw and DrawDebris render through IMGUI with rotated GUI matrices, so
 * they belong in an OnGUI pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyPrototype
{
    public sealed class FlyAnatomy
    {
        private readonly string[] names = {"Body","WingLeft","WingRight","Leg0","Leg1","Leg2","Leg3","Leg4","Leg5"};
        private readonly Texture2D[] textures = new Texture2D[9];
        /// <summary>
        /// Pixel pivot per texture, aligned index by index with names; Load overwrites all nine
        /// when user artwork is present.
        /// </summary>
        private readonly Vector2[] pivots = {new Vector2(200,396), new Vector2(272,32), new Vector2(67,27), new Vector2(172,34), new Vector2(42,29), new Vector2(164,41), new Vector2(36,42), new Vector2(177,39), new Vector2(36,38)};
        public const int LegCount = 4;
        public int Remaining { get; private set; } = LegCount;
        public Color Tint = Color.white;
        private readonly bool[] attached = new bool[LegCount];
        private float phase;
        private float legPhase;
        private float speed;
        private float turn;
        private float slip;
        private float previousFacing;
        private float lean;
        private float bonusWings;
        private bool userArtwork;

        /// <summary>
        /// Maps the four logical legs to texture indices Leg0, Leg1, Leg4 and Leg5; logical 0 and 1
        /// are the front pair, 2 and 3 the back pair.
        /// </summary>
        private static readonly int[] legParts = {3,4,7,8};
        /// <summary>
        /// Legs are lost in the order 2, 1, 3, 0 and regrown in reverse: at Remaining 4 the loss
        /// reads slot 0 (leg 2), and regrowing from Remaining 3 reads slot 0 again.
        /// </summary>
        private static readonly int[] lossOrder = {2,1,3,0};
        private static readonly float[] rest = {103f,-103f,4f,-4f};
        private static float LegScale(int index) { return index >= 2 ? .09f : .065f; }

        private sealed class Debris
        {
            public int Index;
            public Vector2 Position, Origin, Destination, AnchorOffset;
            public KitchenObject Anchor;
            public float Angle, StartAngle, Age, Duration;
        }
        private readonly List<Debris> debris = new List<Debris>();
        public int DebrisCount { get { return debris.Count; } }
        public int FlyingDebrisCount { get { return debris.FindAll(d => d.Age < d.Duration).Count; } }
        public Vector2 DebrisPosition(int index) { return debris[index].Position; }

        public float WingFrequency { get { return 10f + speed * 18f + bonusWings; } }
        public bool Loaded { get { foreach (var t in textures) if (t == null) return false; return true; } }
        public void Load()
        {
            userArtwork = Resources.Load<Texture2D>("FLY/UserArt/Body") != null;
            for (int i = 0; i < names.Length; i++) textures[i] = Resources.Load<Texture2D>("FLY/" + (userArtwork ? "UserArt/" : "Anatomy/") + names[i]);
            if (userArtwork) {
                Vector2[] exact = {new Vector2(180,400),new Vector2(250,20),new Vector2(38,20),new Vector2(175,20),new Vector2(30,20),new Vector2(175,20),new Vector2(30,20),new Vector2(175,20),new Vector2(30,20)};
                for (int i = 0; i < exact.Length; i++) pivots[i] = exact[i];
            }
        }
        public void Reset(float facing = 0f) { Remaining = LegCount; Tint = Color.white; bonusWings = 0f; debris.Clear(); phase = legPhase = speed = turn = slip = lean = 0f; previousFacing = facing; for (int i = 0; i < LegCount; i++) attached[i] = true; }
        public bool IsAttached(int index) { return attached[index]; }
        /// <summary>
        /// Even indices sit on the negative x side and odd on the positive side; front legs sit at
        /// y -3.5, back legs at y 12, before scaling and rotation.
        /// </summary>
        public static Vector2 Mount(int index) { return new Vector2(index % 2 == 0 ? -5.5f : 5.5f, index < 2 ? -3.5f : 12f); }
        /// <summary>
        /// Side 1 mirrors side 0 through the sign; the flap amplitude grows from 10 to 27 degrees
        /// as speed goes from 0 to 1, and turning adds up to ±4 degrees to both wings.
        /// </summary>
        public float WingAngle(int side) { return (side == 0 ? 1 : -1) * (35f + Mathf.Sin(phase + side * .12f) * (10f + speed * 17f)) + turn * 4f; }
        public float LegAngle(int index)
        {
            float sign = index % 2 == 0 ? 1 : -1;
            float beat = Mathf.Sin(legPhase + index * 1.7f);
            if (index < 2) return rest[index] + sign * (-speed * 12f + beat * (1.5f + speed * 3.5f)) + lean;
            // Back legs are clamped in the sign-adjusted frame, so leg 2 stays within [-6, 24] and
            // its mirror, leg 3, within [-24, 6].
            float angle = rest[index] + sign * (speed * 5f + beat * (1.5f + speed * 3f)) + lean * .65f;
            return sign * Mathf.Clamp(sign * angle, -6f, 24f);
        }
        public void Step(FlySimulation run, float dt)
        {
            // Exponential smoothing factor that does not depend on frame rate; at dt 1/60 it is
            // about 0.18.
            float blend = 1f - Mathf.Exp(-dt * 12f);
            bonusWings = Mathf.Lerp(bonusWings, run.GoldenRemaining > 0f || run.Slingshot.Remaining > 0f ? 12 : 0, blend);
            speed = Mathf.Lerp(speed, Mathf.Clamp01(run.Motor.Velocity.magnitude / 385f), blend);
            // DeltaAngle takes the shortest signed path, so crossing ±180° gives a small rate
            // rather than a 360° jump; the Max guards against dt of zero.
            float turnRate = Mathf.DeltaAngle(previousFacing * Mathf.Rad2Deg, run.Motor.Facing * Mathf.Rad2Deg) * Mathf.Deg2Rad / Mathf.Max(dt, .0001f);
            previousFacing = run.Motor.Facing;
            // Divided by 4 and clamped, so turn saturates at turn rates of ±4 rad/s or more.
            turn = Mathf.Lerp(turn, Mathf.Clamp(turnRate / 4f, -1f, 1f), blend);
            Vector2 side = new Vector2(-Mathf.Sin(run.Motor.Facing), Mathf.Cos(run.Motor.Facing));
            // Side is the unit vector perpendicular to facing, so slip is lateral velocity; 200
            // units/s of sideways drift saturates it.
            slip = Mathf.Lerp(slip, Mathf.Clamp(Vector2.Dot(run.Motor.Velocity, side) / 200f, -1f, 1f), blend);
            lean = Mathf.Lerp(lean, turn * 8f + slip * 10f, 1f - Mathf.Exp(-dt * 7f));
            // At rest WingFrequency is 10, so phase advances 2π·10·dt; it wraps at 2π to keep
            // floats small.
            phase = (phase + WingFrequency * Mathf.PI * 2f * dt) % (Mathf.PI * 2f);
            legPhase = (legPhase + (2f + speed * 7f) * dt) % (Mathf.PI * 2f);
            StepDebris(dt, run.ScrollSpeed);
            int visible = Mathf.Clamp(run.Lives, 0, LegCount);
            // Regrows legs when lives rise, reading lossOrder backwards so the most recently lost
            // leg returns first.
            while (Remaining < visible) { int index = lossOrder[LegCount - Remaining - 1]; attached[index] = true; Remaining++; }
            while (Remaining > visible) {
                int index = lossOrder[LegCount - Remaining]; float facing = run.Motor.Facing * Mathf.Rad2Deg + 90f;
                Vector2 push = Rotate(new Vector2(index % 2 == 0 ? -1 : 1, .55f), facing);
                // Caps debris at 32 by dropping the oldest piece.
                if (debris.Count >= 32) debris.RemoveAt(0);
                Vector2 position = run.Motor.Position + Rotate(Mount(index), facing);
                Vector2 destination = run.LastImpactPoint;
                // A leg already within 16 units of the impact point is pushed 22 units outward
                // along its side, so it still travels visibly.
                if (Vector2.Distance(position, destination) < 16f) destination += push * 22f;
                // AnchorOffset stores where the impact sat relative to the struck object, so
                // StepDebris can keep the target on that object as it moves.
                debris.Add(new Debris { Index=index, Position=position, Origin=position, Destination=destination, Anchor=run.LastImpactObject, AnchorOffset=run.LastImpactObject==null?Vector2.zero:destination-run.LastImpactObject.Position, StartAngle=facing+LegAngle(index), Angle=facing+LegAngle(index), Duration=run.Settings.LegDetachDuration });
                attached[index] = false; Remaining--;
            }
        }
        public void StepDebris(float dt, float scroll)
        {
            // Iterates backwards so RemoveAt does not skip the next element.
            for (int i=debris.Count-1;i>=0;i--) {
                // Both endpoints scroll left with the world, so a flight in progress keeps its
                // relative path.
                var d=debris[i]; d.Age+=dt; d.Origin+=Vector2.left*scroll*dt;
                if (d.Anchor != null) d.Destination = d.Anchor.Position + d.AnchorOffset;
                else d.Destination += Vector2.left*scroll*dt;
                float progress=Mathf.Clamp01(d.Age/d.Duration); float eased=FlyBalance.Smooth(progress);
                // Eases along the line and adds a sine bump that peaks at -18 in y halfway through
                // and returns to 0 on arrival.
                d.Position=Vector2.Lerp(d.Origin,d.Destination,eased)+new Vector2(0,-18f*Mathf.Sin(progress*Mathf.PI));
                d.Angle=d.StartAngle+35f*eased;
                if(d.Position.x<-100f)debris.RemoveAt(i);
            }
        }
        private static Vector2 Rotate(Vector2 p,float angle){float r=angle*Mathf.Deg2Rad,c=Mathf.Cos(r),s=Mathf.Sin(r);return new Vector2(p.x*c-p.y*s,p.x*s+p.y*c);}
        private void Region(Texture2D texture,Vector2 root,Vector2 pivot,float scale,Rect pixels)
        {
            // Source rectangle is offset from the pivot; the texture coordinate y is flipped
            // because UV origin is bottom-left while pixel rows here count from the top.
            GUI.DrawTextureWithTexCoords(new Rect(root.x+(pixels.x-pivot.x)*scale,root.y+(pixels.y-pivot.y)*scale,pixels.width*scale,pixels.height*scale),texture,
                new Rect(pixels.x/texture.width,1-pixels.yMax/texture.height,pixels.width/texture.width,pixels.height/texture.height));
        }
        private void Part(int index,Vector2 root,float angle,float scale,float alpha=1f)
        {
            Texture2D t=textures[index]; if(t==null)return;
            // GUI.matrix and GUI.color are global IMGUI state; they are restored at the end so
            // later draws are unaffected.
            Matrix4x4 old=GUI.matrix; Color oldColor=GUI.color; GUI.matrix=FlyView.RotateAt(old,root,angle);
            // Only the body takes Tint; wings and legs keep white with the given alpha.
            GUI.color=index==0?new Color(Tint.r,Tint.g,Tint.b,alpha):new Color(1,1,1,alpha);
            // Built-in art for textures 7 and 8 is drawn in two regions: the top 54 rows are
            // cropped horizontally (7 drops its first 100 px, 8 keeps only them), and the rows
            // below are drawn whole.
            if (!userArtwork && (index==7||index==8)) {
                Region(t,root,pivots[index],scale,new Rect(index==7?100:0,0,index==7?t.width-100:100,54));
                Region(t,root,pivots[index],scale,new Rect(0,54,t.width,t.height-54));
            } else GUI.DrawTexture(new Rect(root.x-pivots[index].x*scale,root.y-pivots[index].y*scale,t.width*scale,t.height*scale),t);
            GUI.matrix=old; GUI.color=oldColor;
        }
        /// <summary>
        /// Forces full speed and a 32 Hz wing beat, without the smoothing that Step applies.
        /// </summary>
        public void AnimateBonus(float dt){ speed=1f; phase=(phase+Mathf.PI*64f*dt)%(Mathf.PI*2f);}
        public void Draw(Vector2 position,float facing,float scale=1f)
        {
            // Facing is in radians; the +90° aligns the art's axis with the motion direction.
            float angle=facing*Mathf.Rad2Deg+90f;
            Part(1,position+Rotate(new Vector2(-4,-7)*scale,angle),angle+WingAngle(0),.064f*scale,1);
            Part(2,position+Rotate(new Vector2(4,-7)*scale,angle),angle+WingAngle(1),.064f*scale,1);
            for (int piece=0;piece<LegCount;piece++) if(attached[piece])Part(legParts[piece],position+Rotate(Mount(piece)*scale,angle),angle+LegAngle(piece),LegScale(piece)*scale);
            // The body is drawn last so it overlaps the wing roots and leg mounts.
            Part(0,position,angle,.067f*scale);
        }
        public void DrawDebris(){ foreach(var d in debris)Part(legParts[d.Index],d.Position,d.Angle,LegScale(d.Index)); }
    }
}
