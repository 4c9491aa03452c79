/*
 * Bit flags that combine, e.g. Top | Left is 5; None is 0.
 */
using System;

namespace ContentManager.UI.ViewModels.LiveData;

[Flags]
public enum AnchorStyles
{
   None = 0,
   Top = 1,
   Bottom = 2,
   Left = 4,
   Right = 8
}
