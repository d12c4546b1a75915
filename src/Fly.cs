using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

namespace FlyPrototype
{
    public sealed class FlyDebugPanel
    {
        public bool Visible;
        public bool SettingsVisible;
        /// <summary>
        /// Cached once per panel: every public instance field of ProgressionSettings, which the
        /// live settings editor walks on each draw to build one row per field.
        /// </summary>
        private readonly FieldInfo[] fields = typeof(ProgressionSettings).GetFields(BindingFlags.Instance|BindingFlags.Public);
        private string feedback = "D — debug · F2 — настройки";
        private Vector2 scroll, settingsScroll;
        /// <summary>
        /// Holds the text last typed per field name, so a half-typed number survives from one GUI
        /// pass to the next instead of being rebuilt from the field value.
        /// </summary>
        private readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        public bool ShowFoodGeometry = true;

        public void ReadKeys()
        {
            var kb = Keyboard.current;
            // With no keyboard attached, the flags keep their current values.
            if (kb == null) return;
            if (kb.dKey.wasPressedThisFrame) Visible = !Visible;
            // F2 also forces Visible on because Draw returns before the settings panel while the
            // main panel is hidden, so the settings panel could never appear on its own.
            if (kb.f2Key.wasPressedThisFrame) { Visible = true; SettingsVisible = !SettingsVisible; }
        }

        /// <summary>
        /// nearestHazardVolume is only displayed; the caller supplies it, and it reads 0 when
        /// omitted.
        /// </summary>
        public void Draw(FlySimulation run, float nearestHazardVolume = 0f)
        {
            if (!Visible) return;
            var settings = run.Settings;
            var director = run.Director;
            GUI.Box(new Rect(10f, 195f, 425f, 510f), "");
            GUILayout.BeginArea(new Rect(20f, 205f, 405f, 490f));
            scroll = GUILayout.BeginScrollView(scroll);
            GUILayout.Label($"FLY DEBUG · {director.RunTime:F1} s · stage {director.DifficultyStage} · scroll {director.CurrentScrollSpeed:F0}");
            // Course distance is in pixels and shown as metres at 100 px each; the tutorial test
            // below scales TutorialDistance the same way, so TutorialDistance 30 covers the first
            // 3000 px.
            var swatterRange = settings.SwatterRange(run.Course.Distance);
            GUILayout.Label($"Metres {run.Course.Distance / 100f:F1} · new radius x{settings.RadiusAt(run.Course.Distance):F2}");
            GUILayout.Label($"Swatter x{swatterRange.x:F2}–{swatterRange.y:F2} interval {settings.SwatterInterval(run.Course.Distance):F1}");
            foreach (var swatter in run.Swatters) GUILayout.Label($"Active swatter x{swatter.SpeedMultiplier:F2} / {swatter.ApproachSpeed:F0} px/s · warning {swatter.Warning:F2}");
            GUILayout.Label($"Zone {run.Zone} · tutorial {run.Course.Distance < settings.TutorialDistance * 100f} · {run.GearHint} · cull x < -{settings.CleanupMargin}");
            // A faint red one-pixel vertical line is drawn at x = -CleanupMargin in the current
            // GUI coordinates to mark the cull line; GUI.color is reset right after so later
            // labels are not tinted.
            GUI.color = new Color(1f, 0.30f, 0.30f, 0.30f);
            GUI.DrawTexture(new Rect(-settings.CleanupMargin, 96f, 1f, 624f), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUILayout.Label($"Pulse {director.PulseAvailable} / chain {director.ChainAvailable} / moving {director.MovingAvailable} / gold {director.GoldenAvailable}");
            GUILayout.Label($"Hazard range x{settings.HazardAudioRange:F2} · nearest gain {nearestHazardVolume:F3} · max loops {settings.HazardMaxSimultaneousLoops}");
            ShowFoodGeometry = GUILayout.Toggle(ShowFoodGeometry, "Show pickup circles / full routes / audio radii");
            GUILayout.Label($"Weights: pulse {director.PulseChance:F2} chain {director.ChainChance:F2} moving {director.MovingChance:F2}");
            // Mathf.Max holds the countdown at 0 once the attempt time has passed, rather than
            // showing a negative value.
            GUILayout.Label($"Golden attempt in {Mathf.Max(0,run.Events.NextGoldenAttempt-director.RunTime):F1} s · bonus {run.GoldenRemaining:F1}");
            GUILayout.Label($"Slingshot {settings.EnableSlingshot} · boost {run.Slingshot.Remaining:F1} · cooldown {run.Slingshot.Cooldown:F1}");
            GUILayout.Label("Music by gear: 1 x1.10 / 2 x1.25 / 3 x1.50 · menu original");
            GUILayout.Label("Situation: " + run.Events.LastSituation + " · " + feedback);
            foreach (var hazard in run.Course.Hazards) if (hazard.Pulsing) GUILayout.Label($"Lamp phase {hazard.PulsePhase} · radius x{hazard.RadiusScale:F2} · force x{hazard.ForceScale:F2}");
            foreach (var food in run.Course.Food) if (food.Motion!=FoodMotion.None) GUILayout.Label($"{food.Motion} speed ≤ {FoodTrajectory.Speed(food):F0} px/s");
            GUILayout.BeginHorizontal();
            // Seeks the run clock to the start of the stage clicked.
            for (int stage = 1; stage <= 8; stage++) if (GUILayout.Button(stage.ToString())) director.Seek(director.StageTime(stage));
            GUILayout.EndHorizontal();
            // feedback persists across frames and is shown in the Situation label on later draws.
            if (GUILayout.Button("Spawn golden fly")) feedback = run.Events.SpawnGolden(run) ? "Golden spawned offscreen" : "Locked, already active or bonus running";
            if (GUILayout.Button("Activate golden mode")) run.ActivateGolden();
            if (GUILayout.Button("Spawn food chain")) feedback = run.Events.CreateSituation(run, SituationKind.FoodChain) ? "Chain reserved ahead" : "Locked or space occupied — retry";
            // If moving food is still locked, the run clock is first sought to MovingFoodUnlock so
            // that the situation request can pass the unlock check.
            if (GUILayout.Button("Spawn moving food")) { if (!director.MovingAvailable) director.Seek(settings.MovingFoodUnlock); feedback = run.Events.CreateSituation(run, SituationKind.MovingFood) ? "Moving food reserved ahead" : "Locked or space occupied — retry"; }
            if (GUILayout.Button("Spawn pulse / combination")) feedback = run.Events.CreateSituation(run, SituationKind.PulsePass) ? "Situation reserved ahead" : "Locked or space occupied — retry";
            settings.EnableSlingshot = GUILayout.Toggle(settings.EnableSlingshot, "EnableSlingshot (experimental)");
            SettingsVisible = GUILayout.Toggle(SettingsVisible, "Balance settings (live)");
            GUILayout.EndScrollView();
            GUILayout.EndArea();
            if (!SettingsVisible) return;
            GUI.Box(new Rect(805f, 105f, 465f, 600f), "");
            GUILayout.BeginArea(new Rect(815f, 115f, 445f, 580f));
            settingsScroll = GUILayout.BeginScrollView(settingsScroll);
            GUILayout.Label("LIVE SETTINGS · seconds / logical pixels");
            foreach (var field in fields)
            {
                // Bool fields become toggles, and their value is written back on every draw.
                if (field.FieldType == typeof(bool)) { field.SetValue(settings,GUILayout.Toggle((bool)field.GetValue(settings), field.Name)); continue; }
                GUILayout.BeginHorizontal();
                GUILayout.Label(field.Name, GUILayout.Width(260f));
                // Invariant culture keeps '.' as the decimal mark, matching the invariant parsing
                // used for the typed text below.
                var original = Convert.ToString(field.GetValue(settings),CultureInfo.InvariantCulture);
                // The typed text stays shown while it is a number half-typed ("-", "1.") or still
                // reads as the value, so a redraw does not drop a trailing point or a lone minus.
                if (!typed.TryGetValue(field.Name,out var shown) || !float.TryParse(shown+"0",NumberStyles.Float,CultureInfo.InvariantCulture,out _) || (float.TryParse(shown,NumberStyles.Float,CultureInfo.InvariantCulture,out var typedValue) && typedValue!=Convert.ToSingle(field.GetValue(settings)))) shown = original;
                // The raw text is stored even when it is not a number; on the next pass the check
                // above swaps it back to the field value if appending "0" still does not make it
                // parse.
                var edited = typed[field.Name] = GUILayout.TextField(shown,GUILayout.Width(120f));
                // A value is applied only when the text changed this pass and parses to a finite
                // number, so "1e50" (infinite as float) or "abc" leaves the field untouched.
                if (edited!=shown && float.TryParse(edited,NumberStyles.Float,CultureInfo.InvariantCulture,out var value) && !float.IsNaN(value) && !float.IsInfinity(value))
                {
                    // Int fields are cast, which truncates toward zero: "2.7" becomes 2 and "-2.7"
                    // becomes -2.
                    if (field.FieldType == typeof(int)) field.SetValue(settings,(int)value);
                    else field.SetValue(settings,value);
                    // Sanitize runs after each single edit, before the next field row is read.
                    settings.Sanitize();
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.Label("New values apply immediately; reset for unlock timers / first golden attempt.");
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }
    }

    // Локальные относительные пороги; глобальный radius-фактор применяется поверх.
    public static class FlyBalance
    {
        public const int MaxLives = 4;
        /// <summary>
        /// The count grows by three per stage: stage 1 needs 9 and stage 2 needs 12.
        /// </summary>
        public static int Required(int stage) { return 6 + stage * 3; }
        /// <summary>
        /// Fixed step of 1/120 s.
        /// </summary>
        public const float Step = 1f / 120f;
        public static readonly float[] SpawnY = { 180f, 280f, 380f, 480f, 580f };
        /// <summary>
        /// Indexed by gear 0–3. Gear 0 has no thrust and no turning. Higher gears push harder but
        /// turn slower: gear 3 gives 1000 px/s² at 1.35 rad/s.
        /// </summary>
        public static readonly float[] Thrust = { 0f, 240f, 520f, 1000f };
        public static readonly float[] Turn = { 0f, 6.2f, 2.8f, 1.35f };
        public const float OuterRadius = 280f;
        public const float InnerRadius = 150f;
        public const float OuterStrength = 350f;
        public const float InnerStrength = 500f;
        public const float Drag = 2.6f;
        public const float BaseScroll = 65f;
        public const float Catchup = 430f;
        public const float CatchupStart = .6f;
        public const float CheckDistance = 15000f;
        /// <summary>
        /// Smoothstep on the clamped input: 0.25 maps to 0.15625, 0.5 to 0.5, and values outside
        /// 0–1 give 0 or 1.
        /// </summary>
        public static float Smooth(float value) { value = Mathf.Clamp01(value); return value * value * (3f - 2f * value); }
    }

    /// <summary>
    /// Read polls the mouse and keyboard each frame; ReadPointer maps a screen point into the
    /// 1280×720 logical frame and updates Position.
    /// </summary>
    public sealed class MouseFlightInput
    {
        public Vector2 Position { get; private set; } = new Vector2(490f,365f);
        public bool PointerChanged { get; private set; }
        public bool Restart;
        public bool Pause;
        public bool Space;
        public int Gear;
        public void Reset() { Position=new Vector2(490f,365f); }
        public void Read()
        {
            // Any mouse movement above a tiny threshold, or a left click this frame, counts as a
            // pointer change; ReadPointer resets the flag to false.
            var m=Mouse.current; PointerChanged=m!=null&&(m.delta.ReadValue().sqrMagnitude>.000001f||m.leftButton.wasPressedThisFrame);
            var k=Keyboard.current; Restart=k!=null&&k.rKey.wasPressedThisFrame; Pause=k!=null&&k.escapeKey.wasPressedThisFrame; Space=k!=null&&k.spaceKey.wasPressedThisFrame;
            // If several digit keys are pressed together, the lowest wins; 0 means no gear key was
            // pressed this frame.
            Gear=k==null?0:k.digit1Key.wasPressedThisFrame?1:k.digit2Key.wasPressedThisFrame?2:k.digit3Key.wasPressedThisFrame?3:0;
        }
        public void ReadPointer(Vector2 point,float scale,Vector2 offset)
        {
            var p=FlyView.ToLogical(point,scale,offset); PointerChanged=false;
            // Points outside the logical 1280×720 frame are ignored, so Position keeps its last
            // value.
            if(p.x<0||p.x>1280f||p.y<0||p.y>720f)return;
            // The clamp keeps 12 px from the sides and the bottom, and 108 px from the top.
            Position=new Vector2(Mathf.Clamp(p.x,12f,1268f),Mathf.Clamp(p.y,108f,708f));
        }
    }

    // Чистые правила визуала: тайлы фона и динамика радиусов.
    public static class FlyView
    {
        public static Vector2Int BackgroundTiles(float distance,float tileWidth,float viewportWidth)
        {
            // Gives the first and last tile indices that overlap the view: distance 1000, tile 512
            // and viewport 1280 give (1, 4).
            return new Vector2Int(Mathf.FloorToInt(distance/tileWidth),Mathf.FloorToInt((distance+viewportWidth)/tileWidth));
        }
        public static Vector2 RadiusStretch(float time,float worldX,float y,int layer)
        {
            // Layer 0 is never stretched.
            if(layer==0) return Vector2.one;
            float phase=time*.8f+worldX*.013f+y*.007f+layer*2.1f;
            // Each axis stays within 0.96–1.00. The y axis uses a 0.83 frequency and a 1.7 offset
            // so that it does not pulse in step with x.
            return new Vector2(.98f+.02f*Mathf.Sin(phase),.98f+.02f*Mathf.Sin(phase*.83f+1.7f));
        }
        /// <summary>
        /// Inverse of screen = logical × scale + offset.
        /// </summary>
        public static Vector2 ToLogical(Vector2 point,float scale,Vector2 offset) { return (point-offset)/scale; }
        public static Matrix4x4 RotateAt(Matrix4x4 viewport,Vector2 pivot,float degrees)
        {
            float c=Mathf.Cos(degrees*Mathf.Deg2Rad),s=Mathf.Sin(degrees*Mathf.Deg2Rad);
            var local=Matrix4x4.identity;
            local.m00=c;local.m01=-s;local.m10=s;local.m11=c;
            // The translation equals the pivot minus the rotated pivot, so the pivot maps to
            // itself. Multiplying viewport by local applies the rotation in logical space before
            // the viewport transform.
            local.m03=pivot.x-c*pivot.x+s*pivot.y;local.m13=pivot.y-s*pivot.x-c*pivot.y;
            return viewport*local;
        }
    }

    // Слабый rudder мыши: здоровое скольжение без пинг-понга.
    public sealed class FlyMotor
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Thrust;
        public Vector2 NetForce;
        public float Facing;
        public int Gear = 1;
        public void Reset(Vector2 position)
        {
            Position=position; Velocity=Thrust=NetForce=Vector2.zero; Facing=0; Gear=1;
        }
        /// <summary>
        /// Semi-implicit Euler step. The caller passes the outer, inner and food forces already
        /// computed; Gear must stay within 0–3 or the balance tables throw.
        /// </summary>
        public void Step(Vector2 target,Vector2 outer,Vector2 inner,Vector2 food,float dt,float speedMultiplier=1f)
        {
            Vector2 to=target-Position;
            // Within 2 px of the target, the heading is kept so the fly does not spin on the spot.
            float desired=to.sqrMagnitude>4f?Mathf.Atan2(to.y,to.x):Facing;
            // Wraps the angle difference into [-π, π] so the turn takes the short way: from 170°
            // toward -170°, it turns +20°, not -340°.
            float delta=Mathf.Atan2(Mathf.Sin(desired-Facing),Mathf.Cos(desired-Facing));
            // Turning is rate-limited per step. Gear 1 at 1/120 s turns at most about 0.052 rad.
            Facing+=Mathf.Clamp(delta,-FlyBalance.Turn[Gear]*dt,FlyBalance.Turn[Gear]*dt);
            Thrust=new Vector2(Mathf.Cos(Facing),Mathf.Sin(Facing))*FlyBalance.Thrust[Gear]*speedMultiplier;
            // Drag is linear in velocity, so with no other forces the speed settles at thrust /
            // 2.6. That is about 92 px/s in gear 1 and 385 px/s in gear 3, before the speed
            // multiplier.
            NetForce=Thrust+outer+inner+food-Velocity*FlyBalance.Drag;
            // Velocity is updated first, and position then moves with the new velocity.
            Velocity+=NetForce*dt; Position+=Velocity*dt;
        }
    }
}
