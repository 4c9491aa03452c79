/*
 * Base for a hit-test result: subclasses report which map location was hit, whether it can be
 * deleted and how to describe it. The device point that produced the hit is kept here.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using System;
using System.Drawing;

namespace ContentManager.UI.Wayfinding
{
  internal abstract class FeatureHitTestInfo
  {
    public abstract MapLocation MapLocation { get; }
    public abstract bool CanDelete { get; }
    public abstract string Description { get; }

    public Point DeviceLocation { get; }

    public virtual void Delete()
    {
      if( !CanDelete )
      {
        // Overrides that call the base first get this guard: deleting when CanDelete is false
        // throws InvalidOperationException naming the concrete type.
        throw new InvalidOperationException( GetType()?.ToString() + ": CanDelete is false" );
      }
    }
    public FeatureHitTestInfo( Point deviceLocation )
    {
      DeviceLocation = deviceLocation;
    }
  }
}
