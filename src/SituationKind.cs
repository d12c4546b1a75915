/*
 * Enumerations for situation kinds, chain shapes and food motion, where None means static.
 */
namespace FlyPrototype{
public enum SituationKind{PulsePass,FoodChain,MovingFood,TimedChain,Intercept,DangerousArc,TwinLights,RunningLight}public enum ChainShape{Wave,S,LongArc,Snake,Bypass}
 public enum FoodMotion{None,Horizontal,Vertical,Bounce,Diagonal,Oval}
}
