using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Apps
{
   /// <summary>
   /// Associates an icon with an icon's file and size.
   /// </summary>
   [Serializable]
   public class IconFile : ICloneable
   {
      public IconFile()
      {
         // -1 means "no size". HasSize needs both values to be 0 or more, so setting only one
         // still reports no size.
         Width = Height = -1;
      }

      /// <summary>
      /// The path to the icon file, relative to SignApp's store. Required.
      /// </summary>
      public string? FileName
      {
         get;
         set;
      }

      /// <summary>
      /// Width of the associated icon in pixels. If -1, then no size is specified and 
      /// window dimensions are used instead.
      /// </summary>
      public double Width
      {
         get;
         set;
      }

      /// <summary>
      /// Height of the associated icon in pixels. If -1, then no size is specified and
      /// window dimensions are used instead.
      /// </summary>
      public double Height
      {
         get;
         set;
      }

      /// <summary>
      /// Zero counts as a size; only negative values mean unsized.
      /// </summary>
      public bool HasSize => Width >= 0 && Height >= 0;

      /// <summary>
      /// Overrides Object.Equals()
      /// </summary>
      public override bool Equals(object? obj)
      {
         // File names compare ignoring case ("Icon.PNG" matches "icon.png"), while width and
         // height must match exactly.
         return obj is IconFile iconFile &&
                string.Equals(FileName, iconFile.FileName, StringComparison.OrdinalIgnoreCase) &&
                Width == iconFile.Width && Height == iconFile.Height;
      }


      /// <summary>
      /// Overrides Object.GetHashCode().
      /// </summary>
      public override int GetHashCode()
      {
         return HashHelper.GetHashCode(FileName, Width, Height);
      }

      public override string ToString()
      {
         // Example: "icon.png" with Width 64 and Height 32 gives "icon.png (64x32)"; unsized icons
         // give the bare file name.
         string result = FileName!;
         if (HasSize)
         {
            result += $" ({Width}x{Height})";
         }
         return result;
      }

      #region ICloneable Members

      public object Clone()
      {
         // All three properties are value-like (a string and two doubles), so this copy shares no
         // mutable state.
         return new IconFile
         {
            FileName = FileName,
            Width = Width,
            Height = Height
         };
      }
      #endregion

   }
}
