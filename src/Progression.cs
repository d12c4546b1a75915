/*
 * Holds the tunable numbers for a run's progression and turns elapsed run time and travelled
 * distance into difficulty values. ProgressionSettings stores the raw fields, repairs their ranges
 * and ordering in Sanitize, and maps distance to pickup radius scale and swatter speed and timing.
 * DifficultyDirector keeps one run clock, advanced by Step or set by Seek, and reads a shared
 * ProgressionSettings to derive the stage, feature unlocks, scroll speed, chunk spacing and spawn
 * chances. None of those derived values is cached, so edits to the settings take effect on the
 * next read.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace FlyPrototype
{
/// <summary>
/// Serializable so the fields can be edited and stored as one block; Sanitize is what puts edited
/// values back into safe, ordered ranges.
/// </summary>
[Serializable]
public sealed class ProgressionSettings
{
    public float MusicCrossfadeSeconds=.8f;public float FlyBuzzVolume=.3f;public float CollectibleVolume=.65f;
    public float HazardVolume=.32f;public float HazardAudioRange=1.25f;public float LegDetachVolume=.55f;public float LegDetachDuration=.6f;
    public float FoodPickupRadiusMultiplier=1.4f;public float GoldenCatchRadius=32f;
    public int HazardMaxSimultaneousLoops=3;
    public float MovingFoodPathWidth=640f;public float MovingFoodPathHeight=312f;
    public float MovingFoodSpeed=110f;public float MovingFoodMediumSpeed=150f;public float MovingFoodFastSpeed=190f;
    public int MovingFoodMovementType=0;
    public bool EnableSlingshot;
    /// <summary>
    /// Run-time thresholds compared against DifficultyDirector.RunTime, which has no other
    /// timeline; Sanitize forces them into this listed order, so each later feature unlocks no
    /// earlier than the one before.
    /// </summary>
    public float PulseUnlock=20f,ChainUnlock=40f,MovingFoodUnlock=60f,GoldenUnlock=85f,ComboUnlock=110f,MovingTrapUnlock=150f,EndlessUnlock=210f;
    public float FadePhase=1.5f,WeakPhase=1f,RisePhase=1.5f,StrongPhase=2f,MinPulseRadius=.38f,MinPulseForce=.08f,MaxPulseForce=1f,ChainInterval=18f,MovingFoodInterval=20f,PulseInterval=22f;
    public int ChainMin=4,ChainMax=9,ChainBonus=3;
    public float TrapAmplitude=28f,TrapFrequency=.35f;
    public float GoldenFirstMin=5f,GoldenFirstMax=15f,GoldenAttemptMin=25f,GoldenAttemptMax=35f,GoldenMinInterval=35f;
    public float ChanceFour=.10f,ChanceThree=.18f,ChanceTwo=.28f,ChanceOne=.40f;
    public float GoldenDuration=3f,GoldenSpeed=1.5f,GoldenAttraction=.2f,GoldenGrace=.5f,GoldenScreenSpeed=130f;
    public bool GoldenInvulnerable=true;
    public float DifficultyGrowth=1f,MaxBaseScroll=90f,MinChunkSpacing=780f;
    public float SlingshotDuration=1.5f,SlingshotMultiplier=1.25f,SlingshotCooldown=5f,SlingshotDwell=.5f,SlingshotTurn=.6f,SlingshotExitSpeed=160f;
    public float CleanupMargin=45f;
    public float TutorialDistance=50f;
    /// <summary>
    /// Pickup radius scale keyframes, named for the distance in hundredths of worldDistance where
    /// each applies: Radius50 at 50, Radius100 at 100, and so on up to Radius450 at 450.
    /// </summary>
    public float Radius50=1f,Radius100=1.05f,Radius200=1.12f,Radius300=1.20f,Radius375=1.28f,Radius450=1.35f;
    public float MaxRadiusScale=1.35f;
    public float SwatterSpeed0Min=.8f,SwatterSpeed0Max=1.0f;
    public float SwatterSpeed50Min=.9f,SwatterSpeed50Max=1.2f;
    public float SwatterSpeed100Min=1f,SwatterSpeed100Max=1.4f;
    public float SwatterSpeed200Min=1.2f,SwatterSpeed200Max=1.6f;
    public float SwatterSpeed350Min=1.3f,SwatterSpeed350Max=1.8f;
    /// <summary>
    /// Seconds between swatters at the named distance keyframes, with SwatterMinInterval as the
    /// floor; Sanitize makes them non-increasing as distance grows.
    /// </summary>
    public float SwatterInterval0=16f,SwatterInterval50=13f,SwatterInterval150=10f,SwatterInterval300=7f,SwatterMinInterval=5.5f;
    public float SwatterAnnouncement=1.5f,SwatterFastAnnouncement=.25f,SwatterMinReaction=.55f,SwatterFastReaction=.15f,SwatterBaseSpeed=300f,SwatterApproachDistance=180f;
    public float ChainSpacing=85f,ChainWaveAmplitude=45f,ChainWaveCycles=1f,ChainSnakeCycles=1.4f,ChainMinTurnRadius=110f,ChainLongDistance=100f;
    /// <summary>
    /// Divides distance by 100 and blends between the two nearest radius keyframes, with the blend
    /// factor shaped by FlyBalance.Smooth, then clamps the result to 1..MaxRadiusScale. Example:
    /// worldDistance 15000 gives m=150, which blends Radius100 toward Radius200 with Smooth(0.5).
    /// At m of 50 or less it returns Radius50 flat. Past 450 the last band keeps using Radius375 to
    /// Radius450 with a factor above 1, and the final clamp bounds the result.
    /// </summary>
    public float RadiusAt(float worldDistance)
    {
        float m=worldDistance/100f; return Mathf.Clamp(m<=50?Radius50:m<100?Mathf.Lerp(Radius50,Radius100,FlyBalance.Smooth((m-50)/50)):m<200?Mathf.Lerp(Radius100,Radius200,FlyBalance.Smooth((m-100)/100)):m<300?Mathf.Lerp(Radius200,Radius300,FlyBalance.Smooth((m-200)/100)):m<375?Mathf.Lerp(Radius300,Radius375,FlyBalance.Smooth((m-300)/75)):Mathf.Lerp(Radius375,Radius450,FlyBalance.Smooth((m-375)/75)),1,MaxRadiusScale);
    }
    /// <summary>
    /// Step table with no blending: it returns the (min,max) speed pair of the band containing m.
    /// Example: worldDistance 12000 gives m=120, which falls in the 100 to 200 band and returns the
    /// SwatterSpeed100 pair. Band edges are exclusive, so m=50 exactly already uses the 50 pair.
    /// </summary>
    public Vector2 SwatterRange(float worldDistance)
    {float m=worldDistance/100f;return m<50?new Vector2(SwatterSpeed0Min,SwatterSpeed0Max):m<100?new Vector2(SwatterSpeed50Min,SwatterSpeed50Max):m<200?new Vector2(SwatterSpeed100Min,SwatterSpeed100Max):m<350?new Vector2(SwatterSpeed200Min,SwatterSpeed200Max):new Vector2(SwatterSpeed350Min,SwatterSpeed350Max);}
    /// <summary>
    /// Blends between interval keyframes over three bands: 0 to 50, 50 to 150, and 150 onward.
    /// Example: m=30 blends 16 toward 13 using Smooth(0.6). Beyond 300, the last band's factor
    /// exceeds 1, and Mathf.Max with SwatterMinInterval sets the lower bound.
    /// </summary>
    public float SwatterInterval(float worldDistance)
    {float m=worldDistance/100f;return Mathf.Max(SwatterMinInterval,m<50?Mathf.Lerp(SwatterInterval0,SwatterInterval50,FlyBalance.Smooth(m/50)):m<150?Mathf.Lerp(SwatterInterval50,SwatterInterval150,FlyBalance.Smooth((m-50)/100)):Mathf.Lerp(SwatterInterval150,SwatterInterval300,FlyBalance.Smooth((m-150)/150)));}

    /// <summary>
    /// Clamps every field into a fixed range and orders chained fields so that each is bounded by
    /// the one assigned just before it, so statement order matters here: each bound must already be
    /// sanitized when it is used.
    /// </summary>
    public void Sanitize()
    {
// MaxRadiusScale is clamped before the radius keyframes, which are then chained so each is at
// least the previous one. That keeps RadiusAt non-decreasing with distance. Moving food speeds are
// chained the same way, so medium is at least slow and fast is at least medium.
CollectibleVolume=Mathf.Clamp01(CollectibleVolume);HazardVolume=Mathf.Clamp(HazardVolume,0f,.7f);HazardAudioRange=Mathf.Clamp(HazardAudioRange,1.05f,2f);HazardMaxSimultaneousLoops=Mathf.Clamp(HazardMaxSimultaneousLoops,1,3);LegDetachVolume=Mathf.Clamp01(LegDetachVolume);LegDetachDuration=Mathf.Clamp(LegDetachDuration,.4f,.8f);FoodPickupRadiusMultiplier=Mathf.Clamp(FoodPickupRadiusMultiplier,1f,1.5f);GoldenCatchRadius=Mathf.Clamp(GoldenCatchRadius,24f,45f);MovingFoodPathWidth=Mathf.Clamp(MovingFoodPathWidth,512f,768f);MovingFoodPathHeight=Mathf.Clamp(MovingFoodPathHeight,250f,374f);MovingFoodSpeed=Mathf.Clamp(MovingFoodSpeed,80f,150f);MovingFoodMediumSpeed=Mathf.Clamp(MovingFoodMediumSpeed,MovingFoodSpeed,180f);MovingFoodFastSpeed=Mathf.Clamp(MovingFoodFastSpeed,MovingFoodMediumSpeed,220f);MovingFoodMovementType=Mathf.Clamp(MovingFoodMovementType,0,4);MusicCrossfadeSeconds=Mathf.Clamp(MusicCrossfadeSeconds,.2f,3f);FlyBuzzVolume=Mathf.Clamp01(FlyBuzzVolume);CleanupMargin=Mathf.Clamp(CleanupMargin,15f,150f);TutorialDistance=Mathf.Max(0f,TutorialDistance);MaxRadiusScale=Mathf.Clamp(MaxRadiusScale,1f,1.6f);Radius50=Mathf.Clamp(Radius50,1f,MaxRadiusScale);Radius100=Mathf.Clamp(Radius100,Radius50,MaxRadiusScale);Radius200=Mathf.Clamp(Radius200,Radius100,MaxRadiusScale);Radius300=Mathf.Clamp(Radius300,Radius200,MaxRadiusScale);Radius375=Mathf.Clamp(Radius375,Radius300,MaxRadiusScale);Radius450=Mathf.Clamp(Radius450,Radius375,MaxRadiusScale);
// Each max is clamped after its min and uses that min as its lower bound, so every SwatterRange
// pair satisfies min <= max within 0.5..2.
SwatterSpeed0Min=Mathf.Clamp(SwatterSpeed0Min,.5f,2f);SwatterSpeed0Max=Mathf.Clamp(SwatterSpeed0Max,SwatterSpeed0Min,2f);SwatterSpeed50Min=Mathf.Clamp(SwatterSpeed50Min,.5f,2f);SwatterSpeed50Max=Mathf.Clamp(SwatterSpeed50Max,SwatterSpeed50Min,2f);SwatterSpeed100Min=Mathf.Clamp(SwatterSpeed100Min,.5f,2f);SwatterSpeed100Max=Mathf.Clamp(SwatterSpeed100Max,SwatterSpeed100Min,2f);SwatterSpeed200Min=Mathf.Clamp(SwatterSpeed200Min,.5f,2f);SwatterSpeed200Max=Mathf.Clamp(SwatterSpeed200Max,SwatterSpeed200Min,2f);SwatterSpeed350Min=Mathf.Clamp(SwatterSpeed350Min,.5f,2f);SwatterSpeed350Max=Mathf.Clamp(SwatterSpeed350Max,SwatterSpeed350Min,2f);
// The chain starts from the floor and works upward toward the earliest keyframe, so the intervals
// never grow as distance increases and never fall below SwatterMinInterval, itself at least 4.
SwatterMinInterval=Mathf.Max(4f,SwatterMinInterval);SwatterInterval300=Mathf.Max(SwatterMinInterval,SwatterInterval300);SwatterInterval150=Mathf.Max(SwatterInterval300,SwatterInterval150);SwatterInterval50=Mathf.Max(SwatterInterval150,SwatterInterval50);SwatterInterval0=Mathf.Max(SwatterInterval50,SwatterInterval0);SwatterAnnouncement=Mathf.Clamp(SwatterAnnouncement,1.5f,3f);SwatterFastAnnouncement=Mathf.Clamp(SwatterFastAnnouncement,0f,1f);SwatterMinReaction=Mathf.Clamp(SwatterMinReaction,.5f,2f);SwatterFastReaction=Mathf.Clamp(SwatterFastReaction,0f,.5f);SwatterBaseSpeed=Mathf.Clamp(SwatterBaseSpeed,150f,600f);SwatterApproachDistance=Mathf.Clamp(SwatterApproachDistance,100f,250f);
ChainSpacing=Mathf.Clamp(ChainSpacing,65f,110f);ChainWaveAmplitude=Mathf.Clamp(ChainWaveAmplitude,15f,90f);ChainWaveCycles=Mathf.Clamp(ChainWaveCycles,.5f,1.25f);ChainSnakeCycles=Mathf.Clamp(ChainSnakeCycles,1f,1.75f);ChainMinTurnRadius=Mathf.Clamp(ChainMinTurnRadius,85f,250f);ChainLongDistance=Mathf.Max(50f,ChainLongDistance);
// Each unlock is raised to at least the previous one. DifficultyStage's if-chain assumes this
// order; if it did not hold, a stage whose threshold lay below an earlier one would be skipped.
PulseUnlock=Mathf.Max(0,PulseUnlock);ChainUnlock=Mathf.Max(PulseUnlock,ChainUnlock);MovingFoodUnlock=Mathf.Max(ChainUnlock,MovingFoodUnlock);GoldenUnlock=Mathf.Max(MovingFoodUnlock,GoldenUnlock);ComboUnlock=Mathf.Max(GoldenUnlock,ComboUnlock);
MovingTrapUnlock=Mathf.Max(ComboUnlock,MovingTrapUnlock);EndlessUnlock=Mathf.Max(MovingTrapUnlock,EndlessUnlock);
FadePhase=Mathf.Max(.1f,FadePhase);WeakPhase=Mathf.Max(.1f,WeakPhase);RisePhase=Mathf.Max(.1f,RisePhase);StrongPhase=Mathf.Max(.1f,StrongPhase);MinPulseRadius=Mathf.Clamp(MinPulseRadius,.2f,1);MinPulseForce=Mathf.Clamp01(MinPulseForce);MaxPulseForce=Mathf.Clamp(MaxPulseForce,MinPulseForce,1);
// ChainMax is clamped after ChainMin, so a chain's size range is always valid within 4..9.
ChainMin=Mathf.Clamp(ChainMin,4,6);ChainMax=Mathf.Clamp(ChainMax,ChainMin,9);ChainBonus=Mathf.Max(0,ChainBonus);PulseInterval=Mathf.Max(10,PulseInterval);ChainInterval=Mathf.Max(10,ChainInterval);MovingFoodInterval=Mathf.Max(10,MovingFoodInterval);
TrapAmplitude=Mathf.Clamp(TrapAmplitude,5f,35f);TrapFrequency=Mathf.Clamp(TrapFrequency,.1f,.6f);
// GoldenMinInterval is floored at 35 whatever its configured value, and each golden max is kept at
// least its min.
GoldenFirstMin=Mathf.Max(0,GoldenFirstMin);GoldenFirstMax=Mathf.Max(GoldenFirstMin,GoldenFirstMax);GoldenAttemptMin=Mathf.Max(5,GoldenAttemptMin);GoldenAttemptMax=Mathf.Max(GoldenAttemptMin,GoldenAttemptMax);GoldenMinInterval=Mathf.Max(35f,GoldenMinInterval);ChanceFour=Mathf.Clamp01(ChanceFour);ChanceThree=Mathf.Clamp01(ChanceThree);ChanceTwo=Mathf.Clamp01(ChanceTwo);ChanceOne=Mathf.Clamp01(ChanceOne);GoldenDuration=Mathf.Clamp(GoldenDuration,.1f,10f);GoldenSpeed=Mathf.Clamp(GoldenSpeed,1f,1.8f);GoldenAttraction=Mathf.Clamp01(GoldenAttraction);GoldenGrace=Mathf.Max(.5f,GoldenGrace);GoldenScreenSpeed=Mathf.Clamp(GoldenScreenSpeed,80f,200f);
DifficultyGrowth=Mathf.Clamp(DifficultyGrowth,.1f,3f);MaxBaseScroll=Mathf.Clamp(MaxBaseScroll,65f,100f);MinChunkSpacing=Mathf.Clamp(MinChunkSpacing,760f,1200f);
SlingshotDuration=Mathf.Max(.1f,SlingshotDuration);SlingshotMultiplier=Mathf.Clamp(SlingshotMultiplier,1f,1.4f);SlingshotCooldown=Mathf.Max(2,SlingshotCooldown);SlingshotDwell=Mathf.Max(.25f,SlingshotDwell);SlingshotTurn=Mathf.Max(.3f,SlingshotTurn);SlingshotExitSpeed=Mathf.Max(100,SlingshotExitSpeed);
    }
}

/// <summary>
/// Owns the run clock and derives all difficulty values from it on every read, using the shared
/// Settings.
/// </summary>
public sealed class DifficultyDirector
{
    public readonly ProgressionSettings Settings;public float RunTime{get;private set;}public float CurrentScrollSpeed{get;set;}
    /// <summary>
    /// Returns 1 before PulseUnlock, then gains one stage per unlock passed, up to 8 at
    /// EndlessUnlock. StageTime gives the start time of each stage.
    /// </summary>
    public int DifficultyStage=>RunTime<Settings.PulseUnlock?1:RunTime<Settings.ChainUnlock?2:RunTime<Settings.MovingFoodUnlock?3:RunTime<Settings.GoldenUnlock?4:RunTime<Settings.ComboUnlock?5:RunTime<Settings.MovingTrapUnlock?6:RunTime<Settings.EndlessUnlock?7:8;
    public bool PulseAvailable=>RunTime>=Settings.PulseUnlock;public bool ChainAvailable=>RunTime>=Settings.ChainUnlock;public bool MovingAvailable=>RunTime>=Settings.MovingFoodUnlock;
    public bool GoldenAvailable=>RunTime>=Settings.GoldenUnlock;public bool Combinations=>RunTime>=Settings.ComboUnlock;
    /// <summary>
    /// Starts growing only after MovingTrapUnlock. The ramp length is 180 divided by
    /// DifficultyGrowth; for example, a growth of 2 halves it to 90.
    /// </summary>
    public float Intensity=>FlyBalance.Smooth((RunTime-Settings.MovingTrapUnlock)*Settings.DifficultyGrowth/180);
    /// <summary>
    /// Moves from FlyBalance.BaseScroll toward MaxBaseScroll once past GoldenUnlock. Example: with
    /// growth 1 and RunTime 205, which is 85 plus 120, the factor is Smooth(0.5).
    /// </summary>
    public float BaseScroll=>Mathf.Lerp(FlyBalance.BaseScroll,Settings.MaxBaseScroll,FlyBalance.Smooth((RunTime-Settings.GoldenUnlock)*Settings.DifficultyGrowth/240));
    /// <summary>
    /// Shrinks chunk spacing from 1100 toward MinChunkSpacing, starting at ChainUnlock, over 300
    /// divided by DifficultyGrowth.
    /// </summary>
    public float ChunkSpacing=>Mathf.Lerp(1100,Settings.MinChunkSpacing,FlyBalance.Smooth((RunTime-Settings.ChainUnlock)*Settings.DifficultyGrowth/300));
    /// <summary>
    /// Each spawn chance is 0 until its feature unlocks, then starts at its low value and ramps
    /// toward its high value. Unlike the ramps above, these ignore DifficultyGrowth.
    /// </summary>
    public float PulseChance=>PulseAvailable?Mathf.Lerp(.12f,.45f,FlyBalance.Smooth((RunTime-Settings.PulseUnlock)/130)):0;
    public float ChainChance=>ChainAvailable?Mathf.Lerp(.15f,.5f,FlyBalance.Smooth((RunTime-Settings.ChainUnlock)/110)):0;
    public float MovingChance=>MovingAvailable?Mathf.Lerp(.10f,.40f,FlyBalance.Smooth((RunTime-Settings.MovingFoodUnlock)/110)):0;
    public DifficultyDirector(ProgressionSettings settings){Settings=settings;}
    /// <summary>
    /// Restarts the clock and resets CurrentScrollSpeed. That property is otherwise only written
    /// from outside this class.
    /// </summary>
    public void Reset(){RunTime=0;CurrentScrollSpeed=FlyBalance.BaseScroll;}
    /// <summary>
    /// Negative dt is ignored, so the clock can only move forward here. Seek is the only way to
    /// jump it.
    /// </summary>
    public void Step(float dt){RunTime+=Mathf.Max(0,dt);}
    public void Seek(float seconds){RunTime=Mathf.Max(0,seconds);}
    public float StageTime(int stage)=>stage<=1?0:stage==2?Settings.PulseUnlock:stage==3?Settings.ChainUnlock:stage==4?Settings.MovingFoodUnlock:stage==5?Settings.GoldenUnlock:stage==6?Settings.ComboUnlock:stage==7?Settings.MovingTrapUnlock:Settings.EndlessUnlock;
}
}
