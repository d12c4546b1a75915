/*
 * Builds and scrolls an endless kitchen course kept in four lists: food, hazards, obstacles and
 * spoon decorations. Reset places fixed opening objects, and EnsureAhead spawns chunks until
 * nextChunk reaches 3000. Scroll shifts everything left, reports food that leaves, drops
 * off-screen objects, marks visible ones published and refills ahead. Two seeded linear
 * congruential generators drive lane and art choices.
 */
using UnityEngine;
using System.Collections.Generic;
namespace FlyPrototype{
public enum KitchenItem{Crumb,Berry,Cheese,Fruit,Bait,Zapper,Mug,Plate,Jar,Spoon}
public sealed class KitchenCourse{
 public readonly List<KitchenObject>Food=new List<KitchenObject>();public readonly List<KitchenObject>Hazards=new List<KitchenObject>();
 public readonly List<KitchenObject>Obstacles=new List<KitchenObject>(),Decorations=new List<KitchenObject>();
 /// <summary>
 /// nextChunk is the screen x of the next chunk start and falls as the course scrolls.
 /// </summary>
 public float Distance;public DifficultyDirector Director;public ArcadeProgression Events;public int Generated;int lastDanger=-1,lastSolid=-1,foodSerial;float nextChunk;uint seed;
 public void Reset(){Distance=Generated=foodSerial=0;nextChunk=2420;seed=137;lastDanger=lastSolid=-1;artShuffle=371;lastHazard=lastSmell=-1;hazardBag.Clear();smellBag.Clear();
  Food.Clear();Hazards.Clear();Obstacles.Clear();Decorations.Clear();dangerBag.Clear();solidBag.Clear();
  Food.Add(new KitchenObject(540,365,KitchenItem.Crumb,0,1));
  Food.Add(new KitchenObject(790,410,KitchenItem.Cheese,0,1));Hazards.Add(CreateHazard(1080,230,KitchenItem.Fruit,29));
  Hazards.Add(CreateHazard(1900,510,KitchenItem.Zapper,32));Obstacles.Add(new KitchenObject(1240,545,KitchenItem.Mug,48,1));
  Decorations.Add(new KitchenObject(870,170,KitchenItem.Spoon,0,1));EnsureAhead();}
 double RandomValue(){seed=unchecked(seed*1664525u+1013904223u);return seed/4294967296.0;}
 /// <summary>
 /// Deals the five lanes from a shuffled bag, so each lane appears once per five draws. Draws take
 /// the last entry, so a fresh bag whose last entry repeats the previous lane swaps it with the
 /// first, which avoids back-to-back repeats across refills.
 /// </summary>
 public float NextLane(bool danger){var bag=danger?dangerBag:solidBag;int last=danger?lastDanger:lastSolid;if(bag.Count==0){for(int i=0;i<5;i++)bag.Add(i);for(int i=4;i>0;i--){int j=(int)(RandomValue()*(i+1));int t=bag[i];bag[i]=bag[j];bag[j]=t;}if(bag[4]==last){int t=bag[0];bag[0]=bag[4];bag[4]=t;}}int next=bag[bag.Count-1];bag.RemoveAt(bag.Count-1);if(danger)lastDanger=next;else lastSolid=next;return FlyBalance.SpawnY[next];}
 /// <summary>
 /// Portions follow the requirement of the check band containing worldX: if Required returns 30,
 /// (30*1.5+6)/24 = 2.125 rounds up to 3. Negative x uses band 0, and the result is at least 1.
 /// </summary>
 public int FoodPortions(float worldX){int band=Mathf.Max(0,Mathf.FloorToInt(worldX/FlyBalance.CheckDistance));return Mathf.Max(1,Mathf.CeilToInt((FlyBalance.Required(band)*1.5f+6)/24f));}
 public static float ChunkSpacing(float worldX)=>worldX>=30000?580:worldX>=20000?650:900;
 int DrawArtBag(List<int> bag,int size,ref int last){if(bag.Count==0){for(int i=0;i<size;i++)bag.Add(i);for(int i=size-1;i>0;i--){artShuffle=unchecked(artShuffle*1664525u+1013904223u);int j=(int)(artShuffle%(uint)(i+1));int t=bag[i];bag[i]=bag[j];bag[j]=t;}if(bag[size-1]==last){int t=bag[0];bag[0]=bag[size-1];bag[size-1]=t;}}int art=bag[bag.Count-1];bag.RemoveAt(bag.Count-1);last=art;return art;}
 public KitchenObject CreateHazard(float x,float y,KitchenItem kind,float radius){var o=new KitchenObject(x,y,kind,radius,1){BaseRadiusScale=Director==null?1:Director.Settings.RadiusAt(Distance)};if(kind==KitchenItem.Fruit){o.SmellArt=DrawArtBag(smellBag,3,ref lastSmell);o.OnPlate=true;}return o;}
 readonly List<int>hazardBag=new List<int>(),smellBag=new List<int>(),dangerBag=new List<int>(),solidBag=new List<int>();
 int lastHazard=-1,lastSmell=-1;uint artShuffle=371;
  public float SafeSpacing=>Director==null?ChunkSpacing(nextChunk+Distance):Mathf.Max(Director.ChunkSpacing,FlyBalance.OuterRadius*Director.Settings.RadiusAt(Distance)*2+130f);
  public void EnsureAhead(){while(nextChunk<3000){float spacing=SafeSpacing;Spawn(nextChunk);nextChunk+=spacing;}}
  public void MarkPublished(){foreach(var list in new[]{Food,Hazards,Obstacles,Decorations})foreach(var o in list)if(ObjectVisibility.Visible(o))o.Published=true;}
  public void Spawn(float x){float dangerY=NextLane(true);float solidY=NextLane(false);if(Events!=null&&(Events.Reserved(x)||Events.Reserved(x+600))){Food.Add(new KitchenObject(x,650f,KitchenItem.Crumb,0,FoodPortions(x+Distance)));Food.Add(new KitchenObject(x+600,650f,KitchenItem.Cheese,0,FoodPortions(x+600+Distance)));Generated++;return;}
 // Food goes opposite the danger lane: danger below 380 puts food at 580, above 380 at 180, and
 // exactly 380 alternates by chunk parity.
 float foodY=dangerY<380f?580f:dangerY>380f?180f:Generated%2==1?180f:580f;
 int art=DrawArtBag(hazardBag,5,ref lastHazard);var h=art<3?KitchenItem.Fruit:art==3?KitchenItem.Bait:KitchenItem.Zapper;Hazards.Add(CreateHazard(x+295,dangerY,h,h==KitchenItem.Zapper?32:29));
 // The obstacle offset is spacing minus 130, capped at 520, so spacing 580 gives 450.
 float spacing=Director==null?ChunkSpacing(x+Distance):Director.ChunkSpacing;float clear=Mathf.Min(520f,spacing-130f);Obstacles.Add(new KitchenObject(x+clear,solidY,new[]{KitchenItem.Plate,KitchenItem.Jar,KitchenItem.Mug}[Generated%3],45,1));
 // Generated%3 casts to Crumb, Berry or Cheese. The second food sits 50 before the next chunk when
 // spacing is below 900 (650 gives 600), otherwise at 680.
 Food.Add(new KitchenObject(x,foodY,(KitchenItem)(Generated%3),0,FoodPortions(x+Distance)));float secondFoodX=spacing<900f?spacing-50f:680;Food.Add(new KitchenObject(x+secondFoodX,foodY,(KitchenItem)((Generated+1)%3),0,FoodPortions(x+secondFoodX+Distance)));Decorations.Add(new KitchenObject(x+50,solidY,KitchenItem.Spoon,0,1));Generated++;EnsureFoodSafety();}
 public void EnsureFoodSafety(){
  foreach(var o in Food){if(o.Published||ObjectVisibility.Visible(o)||o.ChainId!=0||o.Motion!=FoodMotion.None||FoodSafe(o.Position))continue;float oldY=o.Position.y;float best=float.PositiveInfinity;float bestY=oldY;
   for(float y=140f;y<=620f;y+=10){var p=new Vector2(o.Position.x,y);if(FoodSafe(p)&&Mathf.Abs(y-oldY)<best){best=Mathf.Abs(y-oldY);bestY=y;}}
   // If no height works, the search steps outward by up to 600, right before left, and takes the
   // first safe point with x at least 1325. If nothing qualifies, the food keeps its old y.
   if(float.IsPositiveInfinity(best)){var origin=o.Position;for(float r=10f;r<=600f&&float.IsPositiveInfinity(best);r+=10f)foreach(float side in new float[]{1,-1})for(float y=140f;y<=620f;y+=10){var p=new Vector2(origin.x+r*side,y);if(float.IsPositiveInfinity(best)&&p.x>=1325f&&FoodSafe(p)){o.Position.x=p.x;bestY=y;best=r;}}}
   o.Position.y=bestY;o.BasePosition=o.Position;
  }
 }
 bool FoodSafe(Vector2 p)=>!Hazards.Exists(h=>KitchenArtwork.HazardDistance(h,p)<=h.MaxOuterRadius+(h.MovingTrap?35:0)+1f)&&!Obstacles.Exists(o=>Vector2.Distance(p,o.Position)<=KitchenArtwork.SolidRadius(o)+26f)&&!Decorations.Exists(o=>SpoonOverlaps(o,p,26f));
 public static Vector2 SpoonPoint(KitchenObject spoon,Vector2 local){float a=Mathf.Cos(-0.45f),s=Mathf.Sin(-0.45f);return spoon.Position+new Vector2(a*local.x-s*local.y,s*local.x+a*local.y);}
 /// <summary>
 /// The spoon is a bowl circle of radius 17 at local (0,-41.5) plus a handle segment from (0,-13)
 /// to (0,57) of half-width 3.5. p is projected onto the handle, clamped to its ends.
 /// </summary>
 public static bool SpoonOverlaps(KitchenObject spoon,Vector2 p,float radius){if(Vector2.Distance(p,SpoonPoint(spoon,new Vector2(0,-41.5f)))<=17f+radius)return true;Vector2 a=SpoonPoint(spoon,new Vector2(0,-13f)),b=SpoonPoint(spoon,new Vector2(0,57f))-a;float t=Mathf.Clamp01(Vector2.Dot(p-a,b)/b.sqrMagnitude);return Vector2.Distance(p,a+b*t)<=3.5f+radius;}
 /// <summary>
 /// Miss runs before the RemoveAll calls so leaving food is reported before it is dropped. Swept
 /// bounds let moving items stay until their whole path is past the margin.
 /// </summary>
 public void Scroll(float travel){Distance+=travel;nextChunk-=travel;Events?.Scroll(travel);foreach(var list in new[]{Food,Hazards,Obstacles,Decorations})foreach(var o in list){o.Position+=Vector2.left*travel;o.BasePosition+=Vector2.left*travel;}float margin=Director==null?45:Director.Settings.CleanupMargin;foreach(var o in Food)if(ObjectVisibility.PastLeft(o,margin))Events?.Miss(o);Food.RemoveAll(o=>ObjectVisibility.PastLeft(o,margin));Hazards.RemoveAll(o=>ObjectVisibility.PastLeft(o,margin));Obstacles.RemoveAll(o=>ObjectVisibility.PastLeft(o,margin));Decorations.RemoveAll(o=>ObjectVisibility.PastLeft(o,margin));MarkPublished();EnsureAhead();}
 /// <summary>
 /// x cycles 1450, 1545, 1640 because % binds before *. The first of the five heights that is clear
 /// of hazards, solids, spoons and food within 50 gets the new food; if none is clear, nothing is
 /// added.
 /// </summary>
 public void Replace(int index){Food.RemoveAt(index);if(Food.Count>=12)return;float x=1450+foodSerial++%3*95;float[] ys={365,440,270,555,180};foreach(float y in ys){var p=new Vector2(x,y);if(Hazards.Exists(h=>KitchenArtwork.Hits(h,p,42f))||Obstacles.Exists(o=>Vector2.Distance(p,o.Position)<=KitchenArtwork.SolidRadius(o)+42f)||Decorations.Exists(o=>o.Kind==KitchenItem.Spoon&&SpoonOverlaps(o,p,24f))||Food.Exists(f=>Vector2.Distance(p,f.Position)<=50f))continue;Food.Add(new KitchenObject(x,y,(KitchenItem)(foodSerial%3),0,FoodPortions(x+Distance)));return;}}
}
}
