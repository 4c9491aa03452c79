/*
 * Keeps one coordinate system per floor index, backed by a default. Reading a floor that has none
 * stores and returns a Clone of the current default, so floors read earlier keep that object even
 * if Default is later assigned something else.
 */
using System.Collections.Generic;
using ZalvaTro.Wayfinding;

namespace Signage.Wayfinding
{
   public class CoordinateSystemCollection
   {
      private readonly Dictionary<int, CoordinateSystem> _coordSystemByFloor = new Dictionary<int, CoordinateSystem>();
      private CoordinateSystem _default = new CoordinateSystem();

      public CoordinateSystemCollection()
      {
      }

      public CoordinateSystem Default
      {
         get { return _default; }
         // A null value is replaced by a new CoordinateSystem, so Default is never null. Assigning
         // a value equal to the current default keeps the existing instance.
         set
         {
            if (value == null)
            {
               value = new CoordinateSystem();
            }

            if(_default.Equals(value)) return;

            _default = value;
         }
      }

      public CoordinateSystem this[int floorIndex]
      {
         get
         {
            CoordinateSystem result;
            if (_coordSystemByFloor.TryGetValue(floorIndex, out result)) return result;

            // Caching the clone means every later read of this floor returns the same object.
            result = (CoordinateSystem)_default.Clone();
            _coordSystemByFloor[floorIndex] = result;

            return result;
         }
         set { _coordSystemByFloor[floorIndex] = value; }
      }
   }
}
