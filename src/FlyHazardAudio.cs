/*
 * Keeps up to three looping hazard sounds, one per AudioSource child under a root, for the nearest
 * hazards whose audible range holds the fly. Each Sync call pauses or resumes all sources when
 * focus or the run's pause changes. Otherwise it picks the nearest heard hazards, frees the
 * sources of hazards no longer picked and gives new ones a free source with their kind's clip. It
 * then eases each source's volume toward its hazard's distance-based volume, or toward silence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyPrototype
{
    /// <summary>
    /// Loops for the nearest hazards whose audio range holds the fly, each source keeping its
    /// hazard while that stays among the nearest.
    /// </summary>
    public sealed class FlyHazardAudio
    {
        private readonly AudioSource[] sources = new AudioSource[3];
        /// <summary>
        /// Parallel to sources: owners[i] is the hazard sources[i] loops for, or null when that
        /// source is free and fading.
        /// </summary>
        private readonly KitchenObject[] owners = new KitchenObject[3];
        private readonly Dictionary<string, AudioClip> clips;
        /// <summary>
        /// The pause state last applied, so Pause or UnPause is called only when it changes.
        /// </summary>
        private bool paused;
        /// <summary>
        /// Loudest target volume among the heard hazards at the last unpaused Sync; while paused it
        /// keeps its old value.
        /// </summary>
        public float NearestVolume { get; private set; }

        public FlyHazardAudio(Transform root, Dictionary<string, AudioClip> clips)
        {
            this.clips = clips;
            for (int i = 0; i < sources.Length; i++)
            {
                var child = root.Find("Hazard " + i);
                if (child == null) { var go = new GameObject("Hazard " + i); go.transform.SetParent(root, false); child = go.transform; }
                var source = child.GetComponent<AudioSource>(); if (source == null) source = child.gameObject.AddComponent<AudioSource>();
                source.playOnAwake = false; source.spatialBlend = 0; source.loop = true; source.volume = 0;
                sources[i] = source;
            }
        }
        private static string Loop(KitchenItem kind) { return kind == KitchenItem.Zapper ? "hazard_light_loop" : kind == KitchenItem.Bait ? "hazard_sticky_loop" : "hazard_rot_loop"; }
        /// <summary>
        /// Falls linearly from HazardVolume at the core to zero at OuterRadius × HazardAudioRange,
        /// and goes negative beyond it. For example, radius 100 and factor 1.5 give a range of 150,
        /// so a distance of 75 gives half of HazardVolume.
        /// </summary>
        private static float Volume(FlySimulation run, KitchenObject h)
        {
            float range = h.OuterRadius * run.Settings.HazardAudioRange;
            return run.Settings.HazardVolume * (1f - KitchenArtwork.HazardDistance(h, run.Motor.Position) / range);
        }
        public void Sync(FlySimulation run, bool focused, float dt)
        {
            bool shouldPause = !focused || run.State == FlySimulation.RunState.Paused;
            if (shouldPause != paused) { paused = shouldPause; foreach (var source in sources) if (paused) source.Pause(); else source.UnPause(); }
            if (paused) return;
            var heard = new List<KitchenObject>();
            // Only in Play are hazards heard; in Menu or GameOver the list stays empty, so every
            // owner is released and fades out.
            if (run.State == FlySimulation.RunState.Play)
                foreach (var h in run.Course.Hazards) if (Volume(run, h) > 0f) heard.Add(h);
            // Nearest first, so the cap below keeps the closest hazards.
            heard.Sort((a, b) => KitchenArtwork.HazardDistance(a, run.Motor.Position).CompareTo(KitchenArtwork.HazardDistance(b, run.Motor.Position)));
            if (heard.Count > run.Settings.HazardMaxSimultaneousLoops) heard.RemoveRange(run.Settings.HazardMaxSimultaneousLoops, heard.Count - run.Settings.HazardMaxSimultaneousLoops);
            for (int i = 0; i < owners.Length; i++) if (owners[i] != null && !heard.Contains(owners[i])) owners[i] = null;
            foreach (var h in heard)
            {
                // A hazard that already owns a source keeps it, so its loop goes on without
                // restarting.
                if (System.Array.IndexOf(owners, h) >= 0) continue;
                int free = System.Array.IndexOf(owners, null);
                owners[free] = h;
                // A claimed source may still be fading another clip, so it is stopped and starts
                // from silence. A missing clip key leaves clip null, and such a source never
                // plays.
                sources[free].Stop(); sources[free].volume = 0;
                sources[free].clip = clips.TryGetValue(Loop(h.Kind), out var clip) ? clip : null;
            }
            NearestVolume = 0f;
            foreach (var h in heard) NearestVolume = Mathf.Max(NearestVolume, Volume(run, h));
            // Frame-rate independent easing: at dt = 1/60, blend ≈ 0.125, so each frame closes
            // about an eighth of the gap.
            float blend = 1 - Mathf.Exp(-dt * 8);
            for (int i = 0; i < sources.Length; i++)
            {
                var source = sources[i];
                source.volume = Mathf.Lerp(source.volume, owners[i] != null ? Volume(run, owners[i]) : 0f, blend);
                if (owners[i] != null && source.clip != null && !source.isPlaying) source.Play();
                // A freed source fades out, then stops.
                if (owners[i] == null && source.isPlaying && source.volume < .002f) source.Stop();
            }
        }
    }
}
