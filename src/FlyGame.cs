/*
 * Runs a Unity arcade game as one self-creating MonoBehaviour. Each frame it reads input, advances
 * a FlySimulation in fixed steps from an accumulator, and passes each tick's result to anatomy
 * animation, paint effects, audio and the saved best score. All drawing happens in OnGUI with
 * immediate-mode calls on a virtual 1280×720 canvas, which is scaled and letterboxed to the
 * screen. After hits the world layer shakes, and the run state picks which overlay is drawn.
 * EnsureResources runs before the first ResetRun, and OnDestroy frees the generated shape
 * textures.
 */
using UnityEngine;

namespace FlyPrototype
{
    public sealed class FlyGame : MonoBehaviour
    {
        /// <summary>
        /// Generated at runtime by ShapeTexture. OnGUI treats a null disc as meaning resources are
        /// not ready yet.
        /// </summary>
        private Texture2D disc;
        private Texture2D ring;
        private Texture2D flyArt;
        private Texture2D kitchenArt;
        private Texture2D lampArt;
        private Texture2D mugArt;
        private Texture2D spoonArt;
        private Texture2D plateArt;
        private Texture2D smallPlateArt;
        private Texture2D flypaperArt;
        private Texture2D swatterArt;
        private Texture2D radiusArt;
        private Texture2D uiHeader;
        private Texture2D uiPanel;
        private Texture2D lifeLeg;
        private Texture2D goalPanel;
        private Texture2D goalFoodFill;
        private Texture2D goalDistanceFill;
        private Font interfaceFont;
        private Font titleFont;
        private GUIStyle labelStyle;
        private GUIStyle buttonStyle;
        private FlyAudio gameAudio;
        private FlyDebugPanel debugPanel;
        private readonly MouseFlightInput input = new MouseFlightInput();
        /// <summary>
        /// Sized to match the load loops in EnsureResources. Drawing code indexes these arrays
        /// directly.
        /// </summary>
        private readonly Texture2D[] smellArtwork = new Texture2D[3];
        private readonly Texture2D[] deadArtwork = new Texture2D[5];
        private readonly Texture2D[] bonusArtwork = new Texture2D[3];
        private readonly FlyAnatomy anatomy = new FlyAnatomy();
        private readonly FlyAnatomy menuAnatomy = new FlyAnatomy();
        private readonly FlyPaintVfx paintVfx = new FlyPaintVfx();
        private readonly FlyAnatomy goldenAnatomy = new FlyAnatomy();
        /// <summary>
        /// clock is game time built from capped unscaled deltas and does not advance while paused.
        /// accumulator holds leftover frame time that is shorter than one fixed step.
        /// </summary>
        private float clock, accumulator, warningStarted;
        private float scale = 1;
        private Vector2 offset;
        /// <summary>
        /// Starts far in the past so the shake in OnGUI is zero until the first hit.
        /// </summary>
        private float hitTime = -10f;
        private int best;
        private string lastWarning = "";
        private bool focused = true;
        public readonly FlySimulation Run = new FlySimulation();
        public FlyMotor Motor => Run.Motor;
        public KitchenCourse Course => Run.Course;
        public int Score => Run.Score;
        private static readonly Color Ink = Hex("314B5D"), Paper = Hex("EDF2EF"), Blue = Hex("A8C2D3"), Gold = Hex("E7CE8A");
        /// <summary>
        /// Runs after the first scene loads and adds the game object only when no FlyGame is found,
        /// so an instance placed in the scene is not doubled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Boot() { if (FindAnyObjectByType<FlyGame>() == null) new GameObject("FLY — Arcade").AddComponent<FlyGame>(); }
        private void Awake()
        {
            // Resources must load before ResetRun, because ResetRun uses gameAudio, the anatomies
            // and paintVfx. The best score defaults to 0 when the PlayerPrefs key is missing.
            Application.targetFrameRate = 120; best = PlayerPrefs.GetInt("FLY.arcade.best", 0); EnsureResources(); ResetRun(false);
        }
        private void OnEnable()
        {
            // Unity calls Awake before OnEnable, so this runs a second time on startup.
            // EnsureResources is written to be repeated: generated textures and audio are built
            // only when missing.
            EnsureResources();
        }
        private void EnsureResources()
        {
            // The golden fly uses its own anatomy, reset to facing 0 and tinted gold, so its
            // animation never touches the player fly's state.
            goldenAnatomy.Load();
            goldenAnatomy.Reset(0f);
            goldenAnatomy.Tint = new Color(1f, 0.75f, 0.15f);
            paintVfx.Load();
            anatomy.Load();
            menuAnatomy.Load();
            menuAnatomy.Reset(0f);
            // These are created objects rather than loaded assets. Building them only when null
            // avoids making a new copy on every enable.
            if (disc == null) disc = ShapeTexture(0);
            if (ring == null) ring = ShapeTexture(1);
            if (radiusArt == null) radiusArt = FlyRadiusArtwork.Prepare(Resources.Load<Texture2D>("FLY/RadiusWash"));
            // Resources.Load returns null for a missing asset. Art, DrawGoalFill, PaperPanel and
            // the other draw paths check for null before drawing.
            flyArt = Resources.Load<Texture2D>("FLY/Fly");
            kitchenArt = Resources.Load<Texture2D>("FLY/Kitchen");
            lampArt = Resources.Load<Texture2D>("FLY/Lamp");
            mugArt = Resources.Load<Texture2D>("FLY/Mug");
            spoonArt = Resources.Load<Texture2D>("FLY/Spoon");
            plateArt = Resources.Load<Texture2D>("FLY/Plate");
            smallPlateArt = Resources.Load<Texture2D>("FLY/SmallPlate");
            flypaperArt = Resources.Load<Texture2D>("FLY/Flypaper");
            swatterArt = Resources.Load<Texture2D>("FLY/Swatter");
            goalPanel = Resources.Load<Texture2D>("FLY/GoalPanel");
            goalFoodFill = Resources.Load<Texture2D>("FLY/GoalFoodFill");
            goalDistanceFill = Resources.Load<Texture2D>("FLY/GoalDistanceFill");
            uiHeader = Resources.Load<Texture2D>("FLY/UIHeader");
            uiPanel = Resources.Load<Texture2D>("FLY/UIPanel");
            lifeLeg = Resources.Load<Texture2D>("FLY/UserArt/Leg4");
            // Order matters: DrawHazard indexes this array by SmellArt, so SmellArt values 0 to 2
            // select these three images in this order.
            for (int i = 0; i < 3; i++) smellArtwork[i] = Resources.Load<Texture2D>("FLY/UserArt/" + new[] { "Apple", "Bread", "Crumbs" }[i]);
            // DrawDeadFlies picks a variant modulo the array length, so every one of the five
            // slots can be chosen.
            for (int i = 0; i < 5; i++) deadArtwork[i] = Resources.Load<Texture2D>("FLY/UserArt/Dead" + i);
            // DrawFood maps Crumb to slot 0, Berry to slot 1 and every other food kind to slot 2.
            for (int i = 0; i < 3; i++) bonusArtwork[i] = Resources.Load<Texture2D>("FLY/" + new[] { "BonusCrumb", "BonusApple", "BonusCheese" }[i]);
            interfaceFont = Resources.Load<Font>("FLY/Interface");
            titleFont = Resources.Load<Font>("FLY/Title");
            // Before a new FlyAudio is built, every AudioSource already on this object is stopped
            // and removed so sources do not pile up. Only clips named "FLY cue" are destroyed; any
            // other clip is left alone.
            if (gameAudio == null)
            {
                foreach (AudioSource stale in GetComponents<AudioSource>())
                {
                    stale.Stop();
                    if (stale.clip != null && stale.clip.name == "FLY cue") Destroy(stale.clip);
                    Destroy(stale);
                }
                gameAudio = new FlyAudio();
                gameAudio.Load(gameObject);
            }
            // Clearing the styles makes OnGUI rebuild them with the fonts that were just loaded.
            labelStyle = buttonStyle = null;
        }
        /// <summary>
        /// Resetting the simulation comes first, so the Facing, Position and Distance read next
        /// belong to the new run. Clearing input, accumulator and hitTime stops leftover time or
        /// shake from carrying over.
        /// </summary>
        public void ResetRun(bool play)
        {
            Run.Reset(play);
            gameAudio?.Reset();
            anatomy.Reset(Motor.Facing);
            paintVfx.Reset(Motor.Position, Course.Distance, Motor.Facing);
            input.Reset(); accumulator = 0f; hitTime = -10f;
        }
        /// <summary>
        /// Clearing the accumulator means time spent out of focus is not simulated in one burst
        /// when focus returns.
        /// </summary>
        private void OnApplicationFocus(bool value) { focused = value; accumulator = 0f; }
        private void Update()
        {
            // Fits the 1280×720 canvas inside the window while keeping its aspect ratio. At
            // 1920×1200, scale is min(1.5, 1.667) = 1.5 and offset.y = (1200 − 1080) / 2 = 60. The
            // 0.01 floor prevents a zero scale.
            scale = Mathf.Max(0.01f, Mathf.Min(Screen.width / 1280f, Screen.height / 720f));
            offset = new Vector2((Screen.width - 1280 * scale) / 2, (Screen.height - 720 * scale) / 2);
            // Input, debug keys and audio sync run even when the window is unfocused; audio
            // receives the focus flag.
            input.Read();
            if (debugPanel == null) debugPanel = new FlyDebugPanel();
            debugPanel.ReadKeys();
            gameAudio?.Sync(Run, focused, Mathf.Min(Time.unscaledDeltaTime, 0.1f));
            if (!focused) return;
            if (input.Pause) { Run.TogglePause(); accumulator = 0f; }
            // R restarts a run during play or after game over. Space restarts only after game
            // over.
            if ((input.Restart && (Run.State == FlySimulation.RunState.Play || Run.State == FlySimulation.RunState.GameOver)) || (input.Space && Run.State == FlySimulation.RunState.GameOver)) ResetRun(true);
            if (input.Gear > 0 && Run.State == FlySimulation.RunState.Play) Motor.Gear = input.Gear;
            // Caps how much time one frame can add. A 0.5 s hitch advances the game by only 0.1 s.
            float unscaled = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            if (Run.State != FlySimulation.RunState.Paused) clock += unscaled;
            // After game over, debris and paint keep fading even though the simulation has
            // stopped.
            if (Run.State == FlySimulation.RunState.GameOver) { anatomy.StepDebris(unscaled, 0f); paintVfx.Fade(unscaled, Course.Distance); }
            if (Run.State != FlySimulation.RunState.Play) return;
            accumulator += unscaled;
            // Fixed-step loop. With a 1/120 s step and a 0.02 s frame, two ticks run and about
            // 0.0033 s carries over. The epsilon lets an accumulator that falls just short through
            // rounding still run its step. The state check stops the loop when a tick ends play.
            while (accumulator + 1e-7f >= FlyBalance.Step && Run.State == FlySimulation.RunState.Play)
            {
                Simulate(input.Position, FlyBalance.Step);
                // Clamping at zero keeps the epsilon case from leaving a negative remainder.
                accumulator = Mathf.Max(0, accumulator - FlyBalance.Step);
            }
        }
        /// <summary>
        /// Splits any dt into chunks no longer than one step and stops early once the state leaves
        /// Play. Each chunk ticks the run first, then animates anatomy, the golden fly and paint
        /// from the motor state after the tick, then hands the tick result to audio.
        /// </summary>
        public void Simulate(Vector2 target, float dt)
        {
            while (dt > 0f && Run.State == FlySimulation.RunState.Play)
            {
                float step = Mathf.Min(dt, FlyBalance.Step); dt -= step;
                FlySimulation.TickEvent result = Run.Tick(target, step);
                anatomy.Step(Run, step);
                goldenAnatomy.AnimateBonus(step);
                paintVfx.Step(Motor.Position, Course.Distance, step, Motor.Facing);
                // Computed before best is updated, so audio hears about the record on the same
                // tick that sets it.
                bool newRecord = result.Collected && Score > best;
                gameAudio?.Tick(Run, result, newRecord);
                // Saves a new record to PlayerPrefs immediately, on every tick that raises it.
                if (result.Collected && Score > best) { best = Score; PlayerPrefs.SetInt("FLY.arcade.best", best); PlayerPrefs.Save(); }
                // Starts the 0.25 s screen shake that OnGUI computes from clock − hitTime.
                if (result.Hit || result.Died) hitTime = clock;
            }
        }
        private void OnGUI()
        {
            if (disc == null) return;
            Event current = Event.current;
            // The pointer is read only during play, from mouse events (or a repaint after the
            // pointer moved), and only below the 96-unit header. At scale 1.5 and offset.y 60,
            // screen y must lie between 204 and 1140.
            if (Run.State == FlySimulation.RunState.Play &&
                (current.type == EventType.MouseMove || current.type == EventType.MouseDrag ||
                 current.type == EventType.MouseDown || (current.type == EventType.Repaint && input.PointerChanged)) &&
                current.mousePosition.y >= offset.y + 96 * scale &&
                current.mousePosition.y <= offset.y + 720 * scale)
                input.ReadPointer(current.mousePosition, scale, offset);
            // Styles are created here because GUI.skin can only be accessed inside OnGUI.
            if (labelStyle == null)
            {
                labelStyle = new GUIStyle(GUI.skin.label) { font = interfaceFont, fontStyle = FontStyle.Normal };
                buttonStyle = new GUIStyle(labelStyle) { alignment = TextAnchor.MiddleCenter };
            }
            Matrix4x4 old = GUI.matrix; Color oldColor = GUI.color;
            // Fills the whole screen, including the letterbox bars, before the canvas transform is
            // applied.
            Box(0, 0, Screen.width, Screen.height, Hex("324E63"));
            GUI.matrix = Matrix4x4.TRS(offset, Quaternion.identity, new Vector3(scale, scale, 1));
            GUI.BeginGroup(new Rect(0, 0, 1280, 720));
            Box(0, 0, 1280, 720, Paper);
            DrawBackground();
            Matrix4x4 world = GUI.matrix;
            // Amplitude is 5 units at the moment of a hit and falls linearly to 0 over 0.25 s. At
            // 0.1 s after a hit it is (1 − 0.4) × 5 = 3. Only the world layer shakes, because the
            // matrix is restored before DrawHUD.
            float shake = Mathf.Clamp01(1f - (clock - hitTime) / 0.25f) * 5f;
            GUI.matrix = world * Matrix4x4.Translate(new Vector3(Mathf.Sin(clock * 150f) * shake, Mathf.Cos(clock * 120f) * shake));
            DrawKitchen(); DrawGoal(); DrawFly();
            // The pulse ring grows as ZonePulse falls: at 0.7 the radius is 24, and at 0 it is 24
            // + 45 = 69.
            if (Run.ZonePulse > 0f) Ring(Motor.Position, 24 + (1 - Run.ZonePulse / 0.7f) * 45, Run.Zone == 2 ? Hex("C46B4E") : Hex("5B9871"));
            if (Run.State == FlySimulation.RunState.Play && Motor.Position.x < 155) Box(0, 96, 120, 624, Hex("C46B4E12"));
            GUI.matrix = world;
            DrawHUD();
            DrawContextWarning();
            if (Run.State == FlySimulation.RunState.Menu) DrawMenu();
            if (Run.State == FlySimulation.RunState.GameOver) DrawDeath();
            if (Run.State == FlySimulation.RunState.Paused) DrawPause();
            if (!focused && Run.State == FlySimulation.RunState.Play) { Round(430, 330, 420, 46, Ink); Label("Пауза — вернись в игру", 430, 330, 420, 17, Paper, TextAnchor.MiddleCenter, 46); }
            debugPanel?.Draw(Run, gameAudio == null ? 0f : gameAudio.NearestHazardVolume);
            GUI.EndGroup(); GUI.matrix = old; GUI.color = oldColor;
        }
        private void DrawBackground()
        {
            // Puts the background in a group starting at canvas y 96, so local y 0 sits under the
            // header.
            GUI.BeginGroup(new Rect(0, 96, 1280, 624)); GUI.color = Color.white;
            if (kitchenArt != null)
            {
                // Each tile is scaled to 624 units high while keeping aspect ratio. A 2048×1024
                // image gives tiles 1248 wide.
                float width = 624f * kitchenArt.width / kitchenArt.height;
                Vector2Int range = FlyView.BackgroundTiles(Course.Distance, width, 1280);
                // Odd tiles use a negative UV width, which mirrors them so neighbouring edges show
                // the same pixels. The extra unit of width hides gaps between tiles.
                for (int i = range.x; i <= range.y; i++)
                    GUI.DrawTextureWithTexCoords(new Rect(i * width - Course.Distance, 0, width + 1, 624), kitchenArt, i % 2 == 0 ? new Rect(0, 0, 1, 1) : new Rect(1, 0, -1, 1));
            }
            else Box(0, 0, 1280, 624, Blue);
            Box(0, 0, 1280, 624, Hex("ECF3F21A")); GUI.EndGroup();
        }
        private void DrawKitchen()
        {
            // The call order sets the layering: paint, hazards, obstacles, spoons, debug overlays,
            // food, swatters, then the golden fly on top.
            paintVfx.Draw(Course.Distance);
            foreach (KitchenObject hazard in Course.Hazards) DrawHazard(hazard);
            foreach (KitchenObject obstacle in Course.Obstacles) DrawObstacle(obstacle);
            foreach (KitchenObject spoon in Course.Decorations) { Vector2 p = spoon.Position; Matrix4x4 prior = GUI.matrix; GUI.matrix = FlyView.RotateAt(prior, p, -25.7831f); Art(spoonArt, KitchenArtwork.Bounds(KitchenItem.Spoon, p)); GUI.matrix = prior; }
            if (debugPanel != null && debugPanel.Visible && debugPanel.ShowFoodGeometry)
            {
                foreach (KitchenObject food in Course.Food)
                {
                    Ring(food.Position, Run.FoodPickupRadius, new Color(0.9f, 0.2f, 0.3f, 0.8f));
                    if (food.Motion != FoodMotion.None)
                    {
                        // Samples phases from 0 to 2π / MotionFrequency in 80 steps and joins them
                        // with lines. At frequency 2 the last phase is π.
                        Vector2 previous = food.BasePosition + FoodTrajectory.Offset(food, 0f);
                        const float span = 2f * Mathf.PI;
                        const int segments = 80;
                        for (int i = 1; i <= segments; i++)
                        {
                            float phase = i * span / (segments * food.MotionFrequency);
                            Vector2 current = food.BasePosition + FoodTrajectory.Offset(food, phase);
                            Line(previous, current, new Color(0.2f, 0.4f, 0.8f, 0.6f), 1f);
                            previous = current;
                        }
                    }
                }
                // Debug view of each hazard's audio range: the outer radius scaled by
                // HazardAudioRange.
                foreach (KitchenObject hazard in Course.Hazards)
                    DrawRadius(hazard.Position, hazard.OuterRadius * Run.Settings.HazardAudioRange, new Color(0.7f, 0.2f, 0.9f, 0.08f), hazard.Kind == KitchenItem.Bait ? 85f : 0f);
            }
            foreach (KitchenObject food in Course.Food) DrawFood(food);
            foreach (FlySimulation.Swatter swatter in Run.Swatters) DrawSwatter(swatter);
            DrawGoldenFly();
        }
        private void DrawSwatter(FlySimulation.Swatter swatter)
        {
            Vector2 p = swatter.Position;
            // During the warning, progress runs from 0 to 1 and the inner ring shrinks from radius
            // 70 to 59, meeting the fixed ring just as the warning ends.
            if (swatter.Age < swatter.Warning)
            {
                float progress = swatter.Age / swatter.Warning;
                Oval(p.x - 59, p.y - 59, 118, 118, Hex("C46B4E35")); Ring(p, 59, Hex("B94C42")); Ring(p, 70 - progress * 11, Hex("B94C4280"));
                Line(p + Vector2.left * 9, p + Vector2.right * 9, Hex("B94C42"), 2); Line(p + Vector2.up * 9, p + Vector2.down * 9, Hex("B94C42"), 2);
                // The swatter art appears only within ApproachDuration of the end of the warning.
                if (swatter.Age >= swatter.Warning - swatter.ApproachDuration) DrawSwatterArtwork(swatter, 1f);
                return;
            }
            // After the warning the art is fully opaque while Dangerous. Otherwise it fades over
            // the last 0.55 s of Lifetime; with 0.275 s left, opacity is 0.5.
            float opacity = swatter.Dangerous ? 1 : Mathf.Clamp01((swatter.Lifetime - swatter.Age) / .55f);
            DrawSwatterArtwork(swatter, opacity);
        }
        private void DrawSwatterArtwork(FlySimulation.Swatter swatter, float fade)
        {
            // Canvas y grows downward, so this raises the art by ApproachDistance ×
            // ApproachRemaining. When nothing remains, it sits on the swatter position.
            Vector2 center = swatter.Position + new Vector2(0f,
                -swatter.ApproachDistance * swatter.ApproachRemaining);
            Matrix4x4 prior = GUI.matrix;
            // The art is rotated 160° about center, and the fixed rect offsets are measured from
            // that same center.
            GUI.matrix = FlyView.RotateAt(prior, center, 160f);
            Art(swatterArt, new Rect(center.x - 179.96909f, center.y - 73.25665f, 272.26093f, 387.04892f), fade);
            GUI.matrix = prior;
        }
        private void DrawContextWarning()
        {
            string message = Run.SwatterIncoming ? "Быстрее, мухобойка!" : Run.GearHint;
            // Any change of message restarts the slide-in, including a change to the empty
            // message.
            if (message != lastWarning) { lastWarning = message; warningStarted = clock; }
            if (message.Length == 0) return;
            // If the fly or any hazard sits in the top-left area (x < 420, y < 220), the panel
            // moves to x 860 so it does not cover them.
            bool placeLeft = Motor.Position.x < 420 && Motor.Position.y < 220;
            foreach (KitchenObject hazard in Course.Hazards)
                if (hazard.Position.x < 420 && hazard.Position.y < 220) placeLeft = true;
            float x = placeLeft ? 860 : 48;
            // Over 0.22 s the panel slides from y 132 up to 120 and the font grows from 22 to 24.
            float progress = Mathf.Clamp01((clock - warningStarted) / 0.22f);
            float y = 120 + (1 - FlyBalance.Smooth(progress)) * 12;
            PaperPanel(new Rect(x, y, 350, 46), Color.white);
            Label(message, x + 12, y + 6, 326, Mathf.RoundToInt(22 + 2 * progress), Hex("B52E32"), TextAnchor.MiddleLeft, 34);
        }
        private void Art(Texture2D texture, Rect rect, float opacity = 1f)
        {
            if (texture == null) return;
            // GUI.color keeps this alpha after the method returns. Later draws set their own
            // colour.
            GUI.color = new Color(1, 1, 1, opacity);
            GUI.DrawTexture(rect, texture, ScaleMode.StretchToFill, true);
        }
        private void DrawFood(KitchenObject food)
        {
            Vector2 p = food.Position;
            Texture2D bonus = bonusArtwork[food.Kind == KitchenItem.Crumb ? 0 :
                food.Kind == KitchenItem.Berry ? 1 : 2];
            if (bonus != null)
                Art(bonus, new Rect(p.x - 26, p.y - 26, 52, 52));
            // The portion badge is drawn only for food worth more than one portion.
            if (food.Portions > 1)
            {
                Round(p.x + 8, p.y - 26, 34, 20, Ink);
                Label("×" + food.Portions, p.x + 8, p.y - 26, 34, 11, Paper,
                    TextAnchor.MiddleCenter, 20);
            }
        }
        /// <summary>
        /// Mugs and plates have their own art, and every other obstacle kind uses the small plate.
        /// </summary>
        private void DrawObstacle(KitchenObject o) { Vector2 p = o.Position; Art(o.Kind == KitchenItem.Mug ? mugArt : (o.Kind == KitchenItem.Plate ? plateArt : smallPlateArt), KitchenArtwork.Bounds(o.Kind, p)); DrawDeadFlies(o); }
        /// <summary>
        /// Draws three layers, each stretched by FlyView using clock and the world x (center.x plus
        /// Distance), so the wobble follows the course rather than the screen. A nonzero half
        /// splits the art into its top half, a thin middle strip stretched over 2 × half, and its
        /// bottom half. With half 85 and vertical 100, the pieces cover y−185..−85, −85..+85 and
        /// +85..+185.
        /// </summary>
        private void DrawRadius(Vector2 center, float radius, Color tint, float half = 0f)
        {
            if (radiusArt == null) return;
            Color prior = GUI.color; GUI.color = tint;
            for (int layer = 0; layer < 3; layer++)
            {
                Vector2 stretch = FlyView.RadiusStretch(clock, center.x + Course.Distance, center.y, layer);
                float horizontal = radius * stretch.x, vertical = radius * stretch.y;
                if (half == 0f) GUI.DrawTexture(new Rect(center.x - horizontal, center.y - vertical, horizontal * 2, vertical * 2), radiusArt);
                else
                {
                    GUI.DrawTextureWithTexCoords(new Rect(center.x - horizontal, center.y - half - vertical, horizontal * 2, vertical), radiusArt, new Rect(0, .5f, 1, .5f));
                    GUI.DrawTextureWithTexCoords(new Rect(center.x - horizontal, center.y - half, horizontal * 2, half * 2), radiusArt, new Rect(0, .4995f, 1, .001f));
                    GUI.DrawTextureWithTexCoords(new Rect(center.x - horizontal, center.y + half, horizontal * 2, vertical), radiusArt, new Rect(0, 0, 1, .5f));
                }
            }
            GUI.color = prior;
        }
        private void DrawHazard(KitchenObject h)
        {
            Vector2 p = h.Position;
            // The outer zone is drawn before the inner one, so the inner zone sits on top.
            DrawRadius(p, h.OuterRadius, ZoneTint(h, false), h.Kind == KitchenItem.Bait ? 85f : 0f);
            DrawRadius(p, h.InnerRadius, ZoneTint(h, true), h.Kind == KitchenItem.Bait ? 85f : 0f);
            if (h.IsLight) Art(lampArt, KitchenArtwork.Bounds(h.Kind, p), h.Brightness);
            else if (h.Kind == KitchenItem.Bait) Art(flypaperArt, KitchenArtwork.Bounds(h.Kind, p));
            else
            {
                float footprint = 84 * h.ArtScale;
                if (h.OnPlate)
                {
                    // For SmellArt 2 the plate is 1.44 × footprint. Otherwise it is 1.65 plus 0.15
                    // × ((ArtSeed / 11) % 3); ArtSeed 25 gives 2, so 1.95. Because the height is
                    // 0.93 of the width, an offset of 0.465 centres the plate vertically.
                    float plate = footprint * (h.SmellArt == 2 ? 1.44f : 1.65f + h.ArtSeed / 11 % 3 * .15f);
                    Art(plateArt, new Rect(p.x - plate / 2, p.y - plate * .465f, plate, plate * .93f));
                }
                Texture2D food = smellArtwork[h.SmellArt];
                if (food != null)
                {
                    // Food art keeps its aspect ratio at a height of footprint, which is 84 units
                    // at ArtScale 1.
                    float width = footprint * food.width / food.height;
                    Art(food, new Rect(p.x - width / 2, p.y - footprint / 2, width, footprint));
                }
            }
            DrawDeadFlies(h);
        }
        /// <summary>
        /// Scatters dead-fly sprites deterministically from ArtSeed, so the layout stays the same
        /// every frame without storing anything. Bait gets 3 to 7 sprites and other objects get 1
        /// to 3.
        /// </summary>
        private void DrawDeadFlies(KitchenObject h)
        {
            bool smear = h.Kind == KitchenItem.Bait;
            int count = smear ? 3 + h.ArtSeed % 5 : 1 + h.ArtSeed % 3;
            for (int i = 0; i < count; i++)
            {
                // For ArtSeed 70 and i = 1: 70 / 7 + 137 = 147. That gives an angle of 147° and a
                // distance of the hazard radius + 18 + 17.
                int random = (h.ArtSeed / 7 + i * 137) % 997;
                float angle = random % 360 * Mathf.Deg2Rad;
                float distance = KitchenArtwork.HazardRadius(h) + 18 + random % 26;
                Vector2 p = h.Position + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distance;
                if (smear)
                {
                    // On bait, sprites are spaced evenly along a vertical strip 210 units long,
                    // with ±6 jitter. Across the strip they fall between −25 and +25, since random
                    // × 37 % 51 lies in 0..50.
                    float along = -105f + (i + .5f) * 210f / count + random % 13 - 6;
                    float across = -25 + random * 37 % 51;
                    p = h.Position + new Vector2(across, along);
                }
                Texture2D dead = deadArtwork[(random + i) % deadArtwork.Length];
                if (dead == null) continue;
                // Length runs from 17 to 26, and thickness follows the sprite's aspect ratio.
                float length = 17 + random % 10, thickness = length * dead.height / dead.width;
                Matrix4x4 prior = GUI.matrix;
                GUI.matrix = FlyView.RotateAt(prior, p, random % 360);
                Art(dead, new Rect(p.x - length / 2, p.y - thickness / 2, length, thickness), .85f);
                GUI.matrix = prior;
            }
        }
        /// <summary>
        /// The base tint depends on whether the hazard is a light and whether this is the inner
        /// zone. Fruit replaces it with a colour per SmellArt, with alpha 0.4 for inner and 0.27
        /// for outer. Brightness then scales alpha, so dim hazards show fainter zones.
        /// </summary>
        private Color ZoneTint(KitchenObject h, bool inner)
        {
            Color c = h.IsLight ? (inner ? Hex("E4B74866") : Hex("F7D56F45")) : (inner ? Hex("639A6966") : Hex("84B98445"));
            if (h.Kind == KitchenItem.Fruit)
            {
                c = h.SmellArt == 0 ? Hex("8F9D75") : h.SmellArt == 1 ? Hex("A98B62") : Hex("C59A85");
                c.a = inner ? .4f : .27f;
            }
            c.a *= h.Brightness; return c;
        }
        private void DrawSpeedTrail(Vector2 p, float facing, float strength)
        {
            // This vector points along facing. Subtracting it places the eight ovals behind the
            // fly, 16 to 86 units back.
            Vector2 backward = new Vector2(Mathf.Cos(facing), Mathf.Sin(facing));
            for (int i = 0; i < 8; i++)
            {
                Vector2 at = p - backward * (16 + i * 10);
                // Alpha falls along the trail and never drops below the strength-0.15 level. At
                // strength 0 the first oval has alpha 0.06.
                Color c = Gold; c.a = (1 - i / 8f) * Mathf.Max(.15f, strength) * .4f;
                Oval(at.x - 8, at.y - 8, 16, 16, c);
            }
            Ring(p, 33, new Color(1, .76f, .15f, strength * .8f));
        }
        private void DrawGoldenFly()
        {
            ArcadeProgression.GoldenFly golden = Run.Events.Golden;
            if (golden == null) return;
            DrawSpeedTrail(golden.Position, Mathf.PI, .8f);
            goldenAnatomy.Draw(golden.Position, Mathf.PI, .75f);
        }
        private void DrawFly()
        {
            anatomy.DrawDebris();
            // While invulnerable without the golden effect, the fly is hidden on every other 1/12
            // s interval, which makes it blink.
            if (Run.GoldenRemaining <= 0 && Run.Invulnerable > 0 &&
                Mathf.FloorToInt(clock * 12) % 2 == 1) return;
            // In the last 0.5 s of the golden effect, the tint alternates between full and 0.35
            // roughly every 0.11 s.
            float flash = Run.GoldenRemaining > 0 && Run.GoldenRemaining < .5f ?
                (Mathf.Sin(clock * 28) > 0 ? 1 : .35f) : 1;
            anatomy.Tint = Color.Lerp(Color.white, new Color(1, .72f, .16f), Run.GoldenBlend * flash);
            // The trail shows while the golden blend is above 0.01 or a slingshot is active.
            if (Run.GoldenBlend > .01f || Run.Slingshot.Remaining > 0)
                DrawSpeedTrail(Motor.Position, Motor.Facing, Run.GoldenBlend * flash);
            anatomy.Draw(Motor.Position, Motor.Facing, 1f);
        }
        private void DrawGoal()
        {
            if (Run.State != FlySimulation.RunState.Play && Run.State != FlySimulation.RunState.Paused) return;
            // Counts only food eaten since the last checkpoint, measured against the amount
            // required for the next one.
            int eaten = Score - Run.CheckpointScore;
            int required = Run.Required;
            // Distance units are divided by 100 and rounded up to metres. A gap of 2950 units
            // shows 30 m.
            int remainingM = Mathf.Max(0, Mathf.CeilToInt((Run.Checkpoint - Course.Distance) / 100f));
            Color highlight = remainingM <= 30 && eaten < required ? Hex("A63535") :
                eaten >= required ? Hex("456744") : Ink;
            Rect panelRect = new Rect(430, 120, 420, 75);
            Art(goalPanel, panelRect);
            Label(Run.CheckpointFlash > 0 ? "✓ Проверка пройдена" : eaten >= required ? "Запас еды собран" : "Собери еду до проверки", 445, 124, 300, 13, Ink, TextAnchor.MiddleLeft, 24);
            Label(remainingM + " м", 760, 124, 74, 13, highlight, TextAnchor.MiddleRight, 24);
            Label(Mathf.Min(eaten, required) + " / " + required, 734, 145, 100, 12, highlight, TextAnchor.MiddleRight, 18);
            // Converts pixel positions in the 915×164 panel art into panel-rect units, so the fill
            // bars line up with the art.
            float sx = panelRect.width / 915f, sy = panelRect.height / 164f;
            DrawGoalFill(goalFoodFill, new Rect(panelRect.x + 24 * sx, panelRect.y + 98 * sy, 860 * sx, 35 * sy), Mathf.Clamp01(eaten / (float)required));
            // Fills by the share of CheckDistance already flown. Halfway to the checkpoint, the
            // fill is 0.5.
            DrawGoalFill(goalDistanceFill, new Rect(panelRect.x + 24 * sx, panelRect.y + 140 * sy, 860 * sx, 11 * sy), 1 - Mathf.Clamp01((Run.Checkpoint - Course.Distance) / FlyBalance.CheckDistance));
        }
        /// <summary>
        /// Crops the texture and the rect together, so a partial fill shows the left part of the
        /// art unsquashed. A fraction of 0.25 shows the left quarter.
        /// </summary>
        private void DrawGoalFill(Texture2D texture, Rect rect, float fraction)
        {
            if (texture == null || fraction <= 0f) return;
            fraction = Mathf.Clamp01(fraction);
            GUI.color = Color.white;
            GUI.DrawTextureWithTexCoords(new Rect(rect.x, rect.y, rect.width * fraction, rect.height), texture, new Rect(0, 0, fraction, 1));
        }
        private void DrawHUD()
        {
            if (uiHeader != null) Art(uiHeader, new Rect(0, 0, 1280, 180));
            else Box(0, 0, 1280, 96, Paper);
            string[] names = { "ЕДА", "МЕТРЫ", "РЕКОРД", "ЖИЗНИ", "ВЫБРАННАЯ СКОРОСТЬ" };
            // "D2" pads to two digits, so 7 shows as "07". The lives and gear slots get no text,
            // because legs and a button are drawn there instead.
            string[] values = { Score.ToString("D2"), Mathf.FloorToInt(Course.Distance / 100f) + " м", best.ToString("D2"), "", Motor.Gear.ToString() };
            for (int i = 0; i < 5; i++)
            {
                float x = 100 + i * 220;
                Label(names[i], x, 12, 200, 10, Hex("6B879A"), TextAnchor.MiddleCenter, 22);
                if (i < 3) Label(values[i], x, 33, 200, 34, Ink, TextAnchor.MiddleCenter, 51, true);
            }
            // Lives already lost are drawn at 0.18 opacity.
            for (int i = 0; i < FlyBalance.MaxLives; i++) Art(lifeLeg, new Rect(815 + i * 25, 39, 23, 36), i < Run.Lives ? 1 : .18f);
            buttonStyle.font = titleFont;
            // The header button cycles gear 1→2→3→1 through (Gear % 3) + 1, and only during play.
            // The title font is swapped in just for this button.
            if (Button(new Rect(980, 33, 200, 51), Motor.Gear.ToString(), Paper, Ink, 34) && Run.State == FlySimulation.RunState.Play) Motor.Gear = (Motor.Gear % 3) + 1;
            buttonStyle.font = interfaceFont;
        }
        private void DrawMenu()
        {
            Box(0, 0, 1280, 720, Hex("233C4B38")); PaperPanel(new Rect(154, 174, 972, 373), Color.white);
            menuAnatomy.Draw(new Vector2(350, 330), -Mathf.PI/2, 3.6f);
            Label("FLY", 610, 220, 440, 88, Ink, TextAnchor.MiddleLeft, 100, true);
            Label("Каждые 150 м собирай еду: 6, 9, 12… порций.\nБереги четыре лапки.\nЗапах тянет к опасности.", 610, 331, 455, 15, Hex("5C788A"), TextAnchor.MiddleLeft, 96);
            if (Button(new Rect(610, 445, 450, 48), "Начать", Hex("395A70"), Paper, 16)) ResetRun(true);
        }
        private void DrawDeath()
        {
            Box(0, 0, 1280, 720, Hex("233C4B38")); PaperPanel(new Rect(370, 223, 540, 285), Color.white);
            Label(Run.Reason, 398, 249, 484, 30, Ink, TextAnchor.MiddleCenter, 64, true);
            Label("Еда " + Score + " · Рекорд " + best + " · " + Mathf.FloorToInt(Course.Distance / 100f) + " м", 398, 320, 484, 17, Ink, TextAnchor.MiddleCenter, 40);
            if (Button(new Rect(408, 382, 464, 48), "Ещё полёт · R / Space", Hex("395A70"), Paper, 16)) ResetRun(true);
            // Returns to the menu by setting the state directly, without resetting the run.
            if (Button(new Rect(408, 442, 464, 35), "В меню", Paper, Ink, 14)) Run.State = FlySimulation.RunState.Menu;
        }
        private void DrawPause()
        {
            Box(0, 0, 1280, 720, Hex("233C4B58")); PaperPanel(new Rect(400, 260, 480, 200), Color.white);
            Label("Пауза", 430, 280, 420, 34, Ink, TextAnchor.MiddleCenter, 70, true);
            // Clearing the accumulator on resume stops paused time from being simulated.
            if (Button(new Rect(440, 374, 400, 48), "Продолжить · Esc", Hex("395A70"), Paper, 16)) { Run.TogglePause(); accumulator = 0; }
        }
        private static void SetTextColor(GUIStyle style, Color color)
        {
            // Setting every state, including the on-states, keeps the text colour from changing on
            // hover, press or focus.
            style.normal.textColor = style.hover.textColor = style.active.textColor = style.focused.textColor = color;
            style.onNormal.textColor = style.onHover.textColor = style.onActive.textColor = style.onFocused.textColor = color;
        }
        private bool Button(Rect rect, string value, Color background, Color color, int size)
        {
            // The button at (980, 33) draws no background, because it sits inside the header art
            // drawn in DrawHUD. Other buttons use a sub-region of uiPanel, or a rounded box if it
            // is missing.
            if (rect.x != 980 || rect.y != 33)
            {
                GUI.color = background;
                if (uiPanel != null) GUI.DrawTextureWithTexCoords(rect, uiPanel, new Rect(0.15622318f, 0.20671141f, 0.77939916f, 0.64832217f));
                else Round(rect.x, rect.y, rect.width, rect.height, background);
            }
            buttonStyle.fontSize = size; SetTextColor(buttonStyle, color);
            GUI.color = Color.white;
            return GUI.Button(rect, value, buttonStyle);
        }
        private void PaperPanel(Rect rect, Color tint)
        {
            if (uiPanel == null) { Round(rect.x, rect.y, rect.width, rect.height, tint); return; }
            GUI.color = tint;
            // Draws the art larger than rect, so rect lands on an inner region of it. A rect 912
            // wide starts 180 to the left and is drawn 1165 wide; a height of 487 starts 106
            // higher and is drawn 745 tall.
            const float left = 180f / 912f, top = 106f / 487f, right = 1345f / 912f, bottom = 851f / 487f;
            GUI.DrawTexture(new Rect(rect.x - left * rect.width, rect.y - top * rect.height, rect.width * (right - left), rect.height * (bottom - top)), uiPanel);
            GUI.color = Color.white;
        }
        private void Label(string value, float x, float y, float w, int size, Color color, TextAnchor align = TextAnchor.MiddleLeft, float h = 44, bool serif = false)
        { GUI.color = Color.white; labelStyle.font = serif ? titleFont : interfaceFont; labelStyle.fontSize = size; SetTextColor(labelStyle, color); labelStyle.alignment = align; GUI.Label(new Rect(x, y, w, h), value, labelStyle); }
        private void Box(float x, float y, float w, float h, Color color) { if (w <= 0 || h <= 0) return; GUI.color = color; GUI.DrawTexture(new Rect(x, y, w, h), Texture2D.whiteTexture); }
        /// <summary>
        /// The corner radius is capped at half the shorter side; a 34×20 badge keeps radius 6.
        /// Colour goes in through the DrawTexture argument, so GUI.color stays white.
        /// </summary>
        private void Round(float x, float y, float w, float h, Color color, float radius = 6f) { if (w <= 0 || h <= 0) return; GUI.color = Color.white; GUI.DrawTexture(new Rect(x, y, w, h), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, color, 0, Mathf.Min(radius, Mathf.Min(w, h) / 2f)); }
        private void Oval(float x, float y, float w, float h, Color color) { GUI.color = color; GUI.DrawTexture(new Rect(x, y, w, h), disc); }
        private void Ring(Vector2 p, float r, Color color) { GUI.color = color; GUI.DrawTexture(new Rect(p.x - r, p.y - r, r * 2, r * 2), ring); }
        /// <summary>
        /// Rotates about a by the angle to b, then draws a box of length |ab| centred on the line
        /// across its width.
        /// </summary>
        private void Line(Vector2 a, Vector2 b, Color color, float width) { Matrix4x4 m = GUI.matrix; GUI.matrix = FlyView.RotateAt(m, a, Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg); Box(a.x, a.y - width / 2, Vector2.Distance(a, b), width, color); GUI.matrix = m; }
        private void Wash(Vector2 p, float r, Color color) { for (int i = 0; i < 5; i++) { float a = i * 2.399f, rx = r * (1 + i * .012f), ry = r * (.98f + i * .008f); Oval(p.x + Mathf.Cos(a) * r * .06f - rx, p.y + Mathf.Sin(a) * r * .06f - ry, rx * 2, ry * 2, color); } }
        /// <summary>
        /// Eight-digit values carry alpha in the last two digits, as in "C46B4E12".
        /// </summary>
        private static Color Hex(string value) { ColorUtility.TryParseHtmlString("#" + value, out Color c); return c; }
        /// <summary>
        /// Builds a 128×128 alpha mask from each pixel's distance d to a circle of radius 61 around
        /// (63.5, 63.5). Kind 0 fills the disc with a one-pixel soft edge: d = −0.5 gives alpha 1,
        /// and d = 0.5 gives 0. Kind 1 draws a ring: d = 0 gives 1, d = 1 gives 0.5, d = 1.5 gives
        /// 0. Because of HideAndDontSave, these textures are freed in OnDestroy.
        /// </summary>
        private static Texture2D ShapeTexture(int kind)
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < 128; y++) for (int x = 0; x < 128; x++)
            {
                float px = x - 63.5f, py = y - 63.5f;
                float d = (kind == 2 ? new Vector2(Mathf.Max(Mathf.Abs(px) - 51, 0), Mathf.Max(Mathf.Abs(py) - 51, 0)).magnitude - 11 : new Vector2(px, py).magnitude - 61);
                float a = kind == 1 ? Mathf.Clamp01(1.5f - Mathf.Abs(d)) : Mathf.Clamp01(.5f - d);
                texture.SetPixel(x, y, new Color(1, 1, 1, a));
            }
            texture.Apply(); return texture;
        }
        private void OnDestroy()
        {
            // Destroys disc, ring and radiusArt, skipping any that are null. Textures that came
            // from Resources.Load are not destroyed here.
            foreach (Object texture in new Object[] { disc, ring, radiusArt })
                if (texture != null) Destroy(texture);
        }
    }
}
