/*
 * How a manipulated region's z-order is raised, then restored or kept.
 */
namespace Signage.Regions {
   public enum RegionManipulationZIndexBehavior
   {
      TopAndRestore,
      TopAndStay,
      None
   }
}
