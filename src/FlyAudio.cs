/*
 * Plays the fly game's audio from simulation state through child AudioSources under one "FLY
 * Audio" object. Load fetches clips and builds the channels, reusing existing children. Tick turns
 * per-frame events into one-shots, pooled collectible voices and a leg-detach voice. Sync pauses
 * everything when unfocused or paused. It crossfades four music tracks by motor gear through
 * MusicCrossfade and eases the three per-gear buzz loops.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyPrototype
{
    /// <summary>
    /// Holds four track gains; Select snapshots the current gains as a new start, so retargeting
    /// mid-fade continues from where the levels are.
    /// </summary>
    public sealed class MusicCrossfade
    {
        public readonly float[] Gains = { 1f, 0f, 0f, 0f };
        private readonly float[] start = { 1f, 0f, 0f, 0f };
        private float elapsed;
        public int Target { get; private set; }
        public void Select(int target)
        {
            target = Mathf.Clamp(target, 0, 3);
            if (target == Target) return;
            for (int i = 0; i < 4; i++) start[i] = Gains[i];
            Target = target;
            elapsed = 0f;
        }
        public void Step(float dt, float duration)
        {
            elapsed += Mathf.Max(0f, dt);
            // Duration is floored at 0.1 s so a zero setting cannot divide by zero.
            float eased = FlyBalance.Smooth(elapsed / Mathf.Max(.1f, duration));
            for (int i = 0; i < 4; i++) Gains[i] = Mathf.Lerp(start[i], i == Target ? 1f : 0f, eased);
        }
    }

    public sealed class FlyAudio
    {
        public const string Music = "background1";
        public static readonly string[] MusicTracks = { "background1", "background1_fast_light", "background1_fast_medium", "background1_fast_strong" };
        private readonly AudioSource[] musicSources = new AudioSource[4];
        private readonly MusicCrossfade musicBlend = new MusicCrossfade();
        private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        private readonly List<AudioSource> sources = new List<AudioSource>();
        private readonly AudioSource[] flights = new AudioSource[3];
        private AudioSource effects, leg;
        private FlyHazardAudio hazards;
        private bool paused, announced, recordPlayed;
        private int lastStage;
        private readonly HashSet<FlySimulation.Swatter> struck = new HashSet<FlySimulation.Swatter>();
        private readonly AudioSource[] collectibles = new AudioSource[3];
        private float lastBonus = -10f;
        private float musicLevel = .14f;

        public static readonly string[] Clips = {"background1","fly_slow_nn","fly_middle_nn","fly_fast_nn","point","bonus","fly_swatter","fly_swatter_hit","gnil","hit_lamp","light_dang","lipuch1","lipuch2","metr_1","minus_lapa","primanka_fly","record1","record2","background1_fast_light","background1_fast_medium","background1_fast_strong","hazard_light_loop","hazard_sticky_loop","hazard_rot_loop","leg_detach_light","leg_detach_smell","leg_detach_sticky","leg_detach_swatter"};
        public float NearestHazardVolume { get { return hazards != null ? hazards.NearestVolume : 0f; } }
        private AudioSource Channel(GameObject root,string name,string clip,bool loop)
        {
            // Finds or creates a child by name, so calling Load again reuses the same sources.
            var child=root.transform.Find(name); if(child==null){var go=new GameObject(name);go.transform.SetParent(root.transform,false);child=go.transform;}
            var source=child.GetComponent<AudioSource>(); if(source==null)source=child.gameObject.AddComponent<AudioSource>();
            source.playOnAwake=false;source.spatialBlend=0;source.loop=loop;source.volume=0;if(clip!=null&&clips.TryGetValue(clip,out var found))source.clip=found;if(!sources.Contains(source))sources.Add(source);
            // Loops start immediately at volume 0; Sync later fades them in by adjusting volume
            // rather than starting them.
            if(loop&&source.clip!=null&& !source.isPlaying)source.Play();return source;
        }
        public void Load(GameObject host)
        {
            foreach(string name in Clips) {
                AudioClip loaded = Resources.Load<AudioClip>("FLY/Audio/" + name);
                if (loaded != null) clips[name] = loaded;
                else Debug.LogWarning("Missing FLY audio: " + name);
            }
            var root=host.transform.Find("FLY Audio");var audioRoot=root==null?new GameObject("FLY Audio"):root.gameObject;if(root==null)audioRoot.transform.SetParent(host.transform,false);
            // All four music tracks loop; only the first keeps playing, and the rest are stopped
            // until Sync selects them.
            for(int i=0;i<MusicTracks.Length;i++){musicSources[i]=Channel(audioRoot,i==0?"Music":"Music "+i,MusicTracks[i],true);musicSources[i].pitch=1f;if(i!=0)musicSources[i].Stop();}
            musicSources[0].volume=.14f;
            effects=Channel(audioRoot,"Effects",null,false);effects.volume=.65f;
            // Clips 1 to 3 are the slow, middle and fast buzz loops, one per gear.
            for(int i=0;i<3;i++)flights[i]=Channel(audioRoot,"Flight "+(i+1),Clips[i+1],true);
            // Stops and removes older "Light" and "Bait" children if they exist under the audio
            // root.
            foreach(string name in new string[]{"Light","Bait"}){var old=audioRoot.transform.Find(name);if(old!=null){var source=old.GetComponent<AudioSource>();if(source!=null)source.Stop();Object.Destroy(old.gameObject);}}
            for(int i=0;i<3;i++){collectibles[i]=Channel(audioRoot,"Collectible "+i,null,false);collectibles[i].volume=.65f;}
            leg=Channel(audioRoot,"Leg detachment",null,false);hazards=new FlyHazardAudio(audioRoot.transform,clips);
        }
        public void Reset(){struck.Clear();announced=recordPlayed=false;lastStage=0;lastBonus=-10f;if(effects!=null)effects.Stop();if(leg!=null)leg.Stop();foreach(var s in collectibles)if(s!=null)s.Stop();}
        private void Play(string name, float gain = 1f)
        {
            if (!paused && effects != null && clips.TryGetValue(name, out AudioClip clip)) effects.PlayOneShot(clip, gain);
        }
        private void PlayCollectible(string name,float gain,FlySimulation run,bool priority=false)
        {
            if(paused||!clips.TryGetValue(name,out var clip))return;
            AudioSource voice=null;int busy=0;
            // Takes the first idle voice and counts busy ones; the count later lowers the volume.
            foreach(var source in collectibles) if(source!=null){if(source.isPlaying)busy++;else if(voice==null)voice=source;}
            // With all three voices busy, normal sounds are dropped and priority sounds take voice
            // 0.
            if(voice==null){if(!priority)return;voice=collectibles[0];}
            // Dividing by √(1+busy) keeps overlaps from stacking loudly: with two busy voices the
            // level is 0.65/√3 ≈ 0.375 of the setting times gain.
            voice.Stop();voice.clip=clip;voice.pitch=1f;voice.volume=.65f*run.Settings.CollectibleVolume*gain/Mathf.Sqrt(1+busy);voice.Play();
        }
        public void Tick(FlySimulation run, FlySimulation.TickEvent result, bool newRecord)
        {
            if(result.Collected)PlayCollectible("point",.65f,run);
            if(result.ChainCompleted||result.GoldenCaught||result.SlingshotBoost){PlayCollectible("bonus",.85f,run,true);lastBonus=run.Director.RunTime;}
            else if(result.GoldenAppeared&&run.Director.RunTime-lastBonus>1f)PlayCollectible("bonus",.45f,run,true);
            if (result.Hit) {
                string clip = result.SwatterHit ? "leg_detach_swatter" : result.HitKind == KitchenItem.Zapper ? "leg_detach_light" : result.HitKind == KitchenItem.Bait ? "leg_detach_sticky" : "leg_detach_smell";
                // Pitch scales with the detach animation length: a duration of 0.6 s plays at
                // pitch 1, and 1.2 s plays at 0.5.
                if (leg != null && clips.TryGetValue(clip, out AudioClip value)) { leg.Stop(); leg.clip = value; leg.pitch = .6f / run.Settings.LegDetachDuration; leg.volume = run.Settings.LegDetachVolume; leg.Play(); }
            }
            if (run.Stage > lastStage) { Play("metr_1", .6f); lastStage = run.Stage; }
            // record1 plays once per run until Reset; record2 plays on death only if record1
            // already played.
            if (newRecord && !recordPlayed) { recordPlayed=true;Play("record1", .55f); }
            if (result.Died && recordPlayed) Play("record2", .5f);
            // Add is evaluated before the SwatterHit test, so each dangerous swatter is marked
            // once and then stays silent even when its first hit was the fly.
            foreach (var attack in run.Swatters) if (attack.Dangerous && struck.Add(attack) && !result.SwatterHit) Play("fly_swatter_hit", .8f);
            // Prunes swatters that have left the run so the set does not grow.
            struck.RemoveWhere(attack => !run.Swatters.Contains(attack));
            if (run.SwatterIncoming && !announced) Play("fly_swatter", .7f);
            // Storing the flag makes the warning fire only on the frame it turns on.
            announced = run.SwatterIncoming;
        }
        public void Sync(FlySimulation run, bool focused, float dt)
        {
            hazards?.Sync(run,focused,dt);
            bool shouldPause = !focused || run.State == FlySimulation.RunState.Paused;
            // Pause and UnPause run only when the state changes, not every frame.
            if (shouldPause != paused) { paused = shouldPause; foreach (var source in sources) if (source != null) { if (paused) source.Pause(); else source.UnPause(); } }
            if (paused) return;
            bool playing=run.State==FlySimulation.RunState.Play;int target=playing?Mathf.Clamp(run.Motor.Gear,1,3):0;
            if(target!=musicBlend.Target){
                // A silent track being brought in starts at the same fraction of its clip as the
                // loudest track; for example, 30 s into a 60 s reference starts an 80 s clip at 40
                // s.
                var next=musicSources[target];if(next!=null&&next.clip!=null&&musicBlend.Gains[target]<.001f){int strongest=0;for(int i=1;i<4;i++)if(musicBlend.Gains[i]>musicBlend.Gains[strongest])strongest=i;var reference=musicSources[strongest];float progress=reference!=null&&reference.clip!=null?Mathf.Repeat(reference.time/reference.clip.length,1f):0f;next.Stop();next.time=progress*next.clip.length;next.pitch=1f;next.Play();}
                musicBlend.Select(target);
            }
            musicBlend.Step(dt,run.Settings.MusicCrossfadeSeconds);
            musicLevel=Mathf.Lerp(musicLevel,playing?.2f:.14f,1-Mathf.Exp(-dt*8));
            // Fully faded tracks that are not the target are stopped, so only the fading tracks
            // keep playing.
            for(int i=0;i<4;i++)if(musicSources[i]!=null){musicSources[i].volume=musicLevel*musicBlend.Gains[i];if(musicBlend.Gains[i]<=0&&i!=musicBlend.Target&&musicSources[i].isPlaying)musicSources[i].Stop();}
            float blend=1-Mathf.Exp(-dt*8);
            // Only the loop matching the current gear fades toward the buzz volume; during the
            // golden bonus all three glide to pitch 1.15.
            for(int i=0;i<3;i++)if(flights[i]!=null){float buzz=playing&&run.Motor.Gear==i+1?run.Settings.FlyBuzzVolume:0f;flights[i].volume=Mathf.Lerp(flights[i].volume,buzz,blend);flights[i].pitch=Mathf.Lerp(flights[i].pitch,run.GoldenRemaining>0?1.15f:1f,blend);}
        }
    }
}
