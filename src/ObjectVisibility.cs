/*
 * Computes screen-space bounding rectangles for course objects and tests them against the
 * 1280-wide play area. Swept bounds cover a moving item's whole path, so removal and replacement
 * wait until every position it can reach qualifies.
 */
using UnityEngine;
namespace FlyPrototype{
public static class ObjectVisibility{
  static Rect Union(Rect a,Rect b)=>Rect.MinMaxRect(Mathf.Min(a.xMin,b.xMin),Mathf.Min(a.yMin,b.yMin),Mathf.Max(a.xMax,b.xMax),Mathf.Max(a.yMax,b.yMax));
  public static bool IsFood(KitchenObject o)=>o.Kind==KitchenItem.Crumb||o.Kind==KitchenItem.Berry||o.Kind==KitchenItem.Cheese;
  public static Rect Bounds(KitchenObject o,bool swept=false){
    var center=swept&&(o.Motion!=FoodMotion.None||o.MovingTrap)?o.BasePosition:o.Position;
    // Food boxes reach 28 left, above and below the centre and 44 right, widened by the trajectory
    // extents.
    if(IsFood(o)){float dx=swept&&o.Motion!=FoodMotion.None?FoodTrajectory.Extents(o).x:0f;float dy=swept&&o.Motion!=FoodMotion.None?FoodTrajectory.Extents(o).y:0f;float xPad=28f+dx;float yPad=28f+dy;return Rect.MinMaxRect(center.x-xPad,center.y-yPad,center.x+44f+dx,center.y+28f+dy);}
    // The spoon box uses half the art diagonal plus the art's offset from centre, which covers any
    // rotation. Bait hazards extend 85 vertically on both sides.
    var art=KitchenArtwork.Bounds(o.Kind,center);if(o.Kind==KitchenItem.Spoon){float safe=art.size.magnitude*.5f+Vector2.Distance(art.center,center);return new Rect(center.x-safe,center.y-safe,safe*2,safe*2);}if(o.Kind==KitchenItem.Fruit||o.Kind==KitchenItem.Zapper||o.Kind==KitchenItem.Bait){float r=swept?o.MaxOuterRadius:o.OuterRadius;float s=o.Kind==KitchenItem.Bait?85f:0f;var hazard=new Rect(center.x-r,center.y-r-s,r*2,r*2+s*2);art=Union(art,hazard);if(swept&&o.MovingTrap){art.yMin-=o.TrapAmplitude;art.yMax+=o.TrapAmplitude;}}return art;
  }
  public static bool Visible(KitchenObject o)=>Bounds(o).Overlaps(new Rect(0f,96f,1280f,624f));
  public static bool CanReplaceAhead(KitchenObject o)=>!o.Published&&Bounds(o,true).xMin>1280f;
  public static bool PastLeft(KitchenObject o,float margin)=>Bounds(o,true).xMax<-margin;
}
}
