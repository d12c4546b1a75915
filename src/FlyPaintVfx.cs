using System.Collections.Generic;
using UnityEngine;

namespace FlyPrototype
{
    /// <summary>
    /// The painted trail behind the fly, kept in course coordinates so it scrolls with the kitchen.
    /// </summary>
    public sealed class FlyPaintVfx
    {
        private struct Mark
        {
            public Vector2 Point;
            public float Facing, Age;
        }
        private const float Spacing = 6f, Life = 1.4f;
        private const int MaxMarks = 240;
        private readonly List<Mark> marks = new List<Mark>();
        private Texture2D brush;

        public void Load() { brush = Resources.Load<Texture2D>("FLY/RadiusWash"); }
        public void Reset(Vector2 position, float distance, float facing)
        {
            marks.Clear();
            marks.Add(new Mark { Point = position + Vector2.right * distance, Facing = facing });
        }
        public void Step(Vector2 position, float distance, float dt, float facing)
        {
            Fade(dt, distance);
            // A mark each few pixels that the fly travels through the kitchen.
            Vector2 point = position + Vector2.right * distance;
            if (marks.Count == 0 || Vector2.Distance(marks[marks.Count - 1].Point, point) >= Spacing)
                marks.Add(new Mark { Point = point, Facing = facing });
            if (marks.Count > MaxMarks) marks.RemoveRange(0, marks.Count - MaxMarks);
        }
        /// <summary>Ages the marks without adding any, so the trail fades out after the run.</summary>
        public void Fade(float dt, float distance)
        {
            for (int i = 0; i < marks.Count; i++) { Mark m = marks[i]; m.Age += dt; marks[i] = m; }
            marks.RemoveAll(m => m.Age >= Life || m.Point.x - distance < -100f);
        }
        public void Draw(float distance)
        {
            if (brush == null) return;
            Color prior = GUI.color;
            foreach (Mark m in marks)
            {
                Vector2 p = new Vector2(m.Point.x - distance, m.Point.y);
                Matrix4x4 matrix = GUI.matrix;
                GUI.matrix = FlyView.RotateAt(matrix, p, m.Facing * Mathf.Rad2Deg);
                GUI.color = new Color(.55f, .66f, .72f, .22f * (1f - m.Age / Life));
                GUI.DrawTexture(new Rect(p.x - 9f, p.y - 5f, 18f, 10f), brush);
                GUI.matrix = matrix;
            }
            GUI.color = prior;
        }
    }

    public static class FlyRadiusArtwork
    {
        /// <summary>
        /// The art stretched over a hazard's zone: white so GUI.color tints it, opaque at the
        /// centre and clear at the rim, the wash's size when there is one.
        /// </summary>
        public static Texture2D Prepare(Texture2D wash)
        {
            int width = wash != null ? wash.width : 128, height = wash != null ? wash.height : 128;
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, name = wash != null ? wash.name : "RadiusWash" };
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++)
            {
                float u = (x + .5f) / width * 2f - 1f, v = (y + .5f) / height * 2f - 1f;
                texture.SetPixel(x, y, new Color(1, 1, 1, 1f - FlyBalance.Smooth(new Vector2(u, v).magnitude)));
            }
            texture.Apply(); return texture;
        }
    }
}
