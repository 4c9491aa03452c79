/*
 * Holds the live layout, motion and touch-manipulation settings of one region and announces
 * changes through INotifyPropertyChanged. The constructor seeds most values from the scheduled
 * region's variables, falling back to the template region's geometry or to fixed defaults. It also
 * records the starting position, size, angle and z-index so the Clear methods can restore them
 * later. Each settable property compares before storing and raises PropertyChanged with its public
 * name constant only when the value differs. Friction and restitution are fixed once read, while
 * the other properties can be changed later, for instance by the script handler.
 */
using System;
using ZalvaTro.Base;
using static Logging;

namespace Signage.Regions
{
  public class RegionPlayerPropertySet : System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Nothing can have subscribed to PropertyChanged while the constructor runs, so the setters
    /// used during reading store values without notifying anyone.
    /// </summary>
    public RegionPlayerPropertySet(ContentManager.DataModel.ScheduledFormatTemplateRegion scheduledRegion)
    {
      ReadPropertiesFromVariables(scheduledRegion);
    }
    
    private void ReadPropertiesFromVariables(ContentManager.DataModel.ScheduledFormatTemplateRegion scheduledRegion)
    {
      // One out variable is reused by every lookup; each branch reads it only right after the
      // TryGetTypedVariable call that filled it has succeeded.
      double doubleValue;

      // Position and size come from the matching variable when present, otherwise from the
      // template region's rectangle. The chosen value also becomes the original that ClearLeft,
      // ClearTop, ClearWidth and ClearHeight return to. Example: with no Left variable and a
      // Region.X of 120, both Left and _originalLeft become 120.
      Left = _originalLeft = scheduledRegion.TryGetTypedVariable(LeftPropertyName, false, out doubleValue) ? doubleValue : scheduledRegion.Region.X;
      Top = _originalTop = scheduledRegion.TryGetTypedVariable(TopPropertyName, false, out doubleValue) ? doubleValue : scheduledRegion.Region.Y;      
      Width = OriginalWidth = scheduledRegion.TryGetTypedVariable(WidthPropertyName, false, out doubleValue) ? doubleValue : scheduledRegion.Region.Width;
      Height = OriginalHeight = scheduledRegion.TryGetTypedVariable(HeightPropertyName, false, out doubleValue) ? doubleValue : scheduledRegion.Region.Height;
      // Size limits are overwritten only when a variable exists; otherwise they keep the field
      // defaults of 1 for the minimums and positive infinity for the maximums.
      if (scheduledRegion.TryGetTypedVariable(MinWidthPropertyName, false, out doubleValue))
      {
        MinWidth = doubleValue;
      }
      if (scheduledRegion.TryGetTypedVariable(MaxWidthPropertyName, false, out doubleValue))
      {
        MaxWidth = doubleValue;
      }
      if (scheduledRegion.TryGetTypedVariable(MinHeightPropertyName, false, out doubleValue))
      {
        MinHeight = doubleValue;
      }
      if (scheduledRegion.TryGetTypedVariable(MaxHeightPropertyName, false, out doubleValue))
      {
        MaxHeight = doubleValue;
      }
      // Angle has no template fallback and starts at 0 unless a variable gives one.
      Angle = _originalAngle = scheduledRegion.TryGetTypedVariable(AnglePropertyName, false, out doubleValue) ? doubleValue : 0;

      // Restitution is looked up under the specific name, then under the shared "Restitution"
      // name, then defaults to 1, and the angular value below repeats this chain on its own.
      // Example: only Restitution = 0.5 gives 0.5 for both; LinearRestitution = 0.8 plus
      // Restitution = 0.5 gives linear 0.8 and angular 0.5. These lookups pass true as the second
      // argument, where the geometry lookups pass false.
      if (scheduledRegion.TryGetTypedVariable("LinearRestitution", true, out doubleValue))
      {
        _linearRestitution = doubleValue;
      }
      else if (scheduledRegion.TryGetTypedVariable("Restitution", true, out doubleValue))
      {
        _linearRestitution = doubleValue;
      }
      else
      {
        _linearRestitution = 1;
      }
      if (scheduledRegion.TryGetTypedVariable("AngularRestitution", true, out doubleValue))
      {
        _angularRestitution = doubleValue;
      }
      else if (scheduledRegion.TryGetTypedVariable("Restitution", true, out doubleValue))
      {
        _angularRestitution = doubleValue;
      }
      else
      {
        _angularRestitution = 1;
      }

      // Friction follows the same three-step chain, with a shared "Friction" fallback and a
      // default of 0.95 for each axis.
      if (scheduledRegion.TryGetTypedVariable("LinearFriction", true, out doubleValue))
      {
        _linearFriction = doubleValue;
      }
      else if (scheduledRegion.TryGetTypedVariable("Friction", true, out doubleValue))
      {
        _linearFriction = doubleValue;
      }
      else
      {
        _linearFriction = 0.95;
      }
      if (scheduledRegion.TryGetTypedVariable("AngularFriction", true, out doubleValue))
      {
        _angularFriction = doubleValue;
      }
      else if (scheduledRegion.TryGetTypedVariable("Friction", true, out doubleValue))
      {
        _angularFriction = doubleValue;
      }
      else
      {
        _angularFriction = 0.95;
      }

      // Speed caps stay at positive infinity unless a variable sets them.
      if (scheduledRegion.TryGetTypedVariable(MaxLinearSpeedPropertyName, false, out doubleValue))
      {
        MaxLinearSpeed = doubleValue;
      }
      if (scheduledRegion.TryGetTypedVariable(MaxAngularSpeedPropertyName, false, out doubleValue))
      {
        MaxAngularSpeed = doubleValue;
      }
      int intValue;
      // Z-index is read as an int and falls back to the template region's ZIndex; the result is
      // kept for ClearZIndex.
      ZIndex = _originalZIndex = scheduledRegion.TryGetTypedVariable(ZIndexPropertyName, false, out intValue) ? intValue : scheduledRegion.Region.ZIndex;

      bool boolValue;
      // All four manipulation flags default to false, so a region cannot be dragged, sized, zoomed
      // or rotated unless its variables allow it.
      CanDrag = scheduledRegion.TryGetTypedVariable(CanDragPropertyName, false, out boolValue) ? boolValue : false;
      CanSize = scheduledRegion.TryGetTypedVariable(CanSizePropertyName, false, out boolValue) ? boolValue : false;
      CanZoom = scheduledRegion.TryGetTypedVariable(CanZoomPropertyName, false, out boolValue) ? boolValue : false;
      CanRotate = scheduledRegion.TryGetTypedVariable(CanRotatePropertyName, false, out boolValue) ? boolValue : false;

      string stringValue;
      // The string is parsed case-insensitively against RegionManipulationZIndexBehavior. An
      // unknown value is logged and the field keeps the enum's default. The field is written
      // directly, bypassing the DragZIndexBehavior setter.
      if (scheduledRegion.TryGetVariableValue("ZIndexBehavior", false, out stringValue))
      {
        RegionManipulationZIndexBehavior r;
        if (Enum.TryParse(stringValue, true, out r))
        {
          _dragZIndexBehavior = r;
        }
        else
        {
          Logger.Warn("Region player: Did not understand ZIndexBehavior value \"" + stringValue + "\". Ignoring.");
        }
      }

      // RotationCenter is parsed as a pair of doubles using
      // ContentManager.Util.Forms.PointSeparators. Both coordinates are set only when parsing
      // succeeds; otherwise the 0.5, 0.5 defaults stay and a warning is logged.
      if (scheduledRegion.TryGetVariableValue("RotationCenter", false, out stringValue))
      {
        double x, y;
        if (ContentManager.Util.Forms.TryParse2DDouble(stringValue, out x, out y, ContentManager.Util.Forms.PointSeparators))
        {
          RotationCenterX = x;
          RotationCenterY = y;
        }
        else
        {
          Logger.Warn("RegionPlayer: Did not understand RotationCenter value \"" + stringValue + "\". Ignoring.");
        }
      }
    }

    /// <summary>
    /// Starting Left as read by the constructor; only ClearLeft reads it back.
    /// </summary>
    double _originalLeft;
    public const string LeftPropertyName = "Left";
    double _left;
    public double Left
    {
      get
      {
        return _left;
      }
      set
      {
        if (_left != value)
        {
          _left = value;
          RaisePropertyChanged(LeftPropertyName);
        }
      }
    }
    /// <summary>
    /// Goes through the setter, so PropertyChanged for Left is raised only if the current value
    /// differs from the original.
    /// </summary>
    public void ClearLeft()
    {
      Left = _originalLeft;
    }

    double _originalTop;
    public const string TopPropertyName = "Top";
    double _top;
    public double Top
    {
      get
      {
        return _top;
      }
      set
      {
        if (_top != value)
        {
          _top = value;
          RaisePropertyChanged(TopPropertyName);
        }
      }
    }
    public void ClearTop()
    {
      Top = _originalTop;
    }

    /// <summary>
    /// NaN marks Right as unset, unlike Left and Top, which always hold a number; HasRight reports
    /// whether a usable value is present.
    /// </summary>
    private double _right = double.NaN;
    public const string RightPropertyName = "Right";
    public double Right
    {
      get
      {
        return _right;
      }
      set
      {
        if (_right != value)
        {
          _right = value;
          RaisePropertyChanged(RightPropertyName);
        }
      }
    }
    public bool HasRight
    {
      get
      {
        return IsDoubleDefined(Right);
      }
    }
    /// <summary>
    /// Clearing means unsetting here, not returning to a read value, since Right is never read from
    /// the region's variables.
    /// </summary>
    public void ClearRight()
    {
      Right = double.NaN;
    }

    /// <summary>
    /// Treats NaN and both infinities as undefined, so setting Right to positive infinity makes
    /// HasRight false, just as ClearRight does.
    /// </summary>
    bool IsDoubleDefined(double value)
    {
      return !double.IsNaN(value) && !double.IsInfinity(value);
    }

    /// <summary>
    /// Bottom follows the same NaN-as-unset convention as Right.
    /// </summary>
    private double _bottom = double.NaN;
    public const string BottomPropertyName = "Bottom";
    public double Bottom
    {
      get
      {
        return _bottom;
      }
      set
      {
        if (_bottom != value)
        {
          _bottom = value;
          RaisePropertyChanged(BottomPropertyName);
        }
      }
    }
    public bool HasBottom
    {
      get
      {
        return IsDoubleDefined(Bottom);
      }
    }
    public void ClearBottom()
    {
      Bottom = double.NaN;
    }

    /// <summary>
    /// Width as read at construction. The private setter means only this class can change it, and
    /// ClearWidth returns to it.
    /// </summary>
    public double OriginalWidth { get; private set; }
    public const string WidthPropertyName = "Width";
    double _width;
    public double Width
    {
      get
      {
        return _width;
      }
      set
      {
        if (_width != value)
        {
          _width = value;
          RaisePropertyChanged(WidthPropertyName);
        }
      }
    }
    public void ClearWidth()
    {
      Width = OriginalWidth;
    }

    public double OriginalHeight { get;  private set; }
    public const string HeightPropertyName = "Height";
    double _height;
    public double Height
    {
      get
      {
        return _height;
      }
      set
      {
        if (_height != value)
        {
          _height = value;
          RaisePropertyChanged(HeightPropertyName);
        }
      }
    }
    public void ClearHeight()
    {
      Height = OriginalHeight;
    }

    /// <summary>
    /// The int casts truncate toward zero, so a Width of 199.7 and a Height of 99.2 give a size of
    /// 199 by 99.
    /// </summary>
    public SizeI DesiredSize
    {
      get
      {
        return new SizeI((int) Width, (int) Height);
      }
    }

    int _originalZIndex;
    public const string ZIndexPropertyName = "ZIndex";
    int _zIndex;
    public int ZIndex
    {
      get
      {
        return _zIndex;
      }
      set
      {
        if (_zIndex != value)
        {
          _zIndex = value;
          RaisePropertyChanged(ZIndexPropertyName);
        }
      }
    }
    public void ClearZIndex()
    {
      ZIndex = _originalZIndex;
    }

    double _originalAngle;
    public const string AnglePropertyName = "Angle";
    double _angle;
    public double Angle
    {
      get
      {
        return _angle;
      }
      set
      {
        if (_angle != value)
        {
          _angle = value;
          RaisePropertyChanged(AnglePropertyName);
        }
      }
    }
    public void ClearAngle()
    {
      Angle = _originalAngle;
    }

    /// <summary>
    /// Minimum and maximum sizes are stored and announced here, but the Width and Height setters do
    /// not clamp against them.
    /// </summary>
    double _minWidth = 1;
    public const string MinWidthPropertyName = "MinWidth";
    public double MinWidth
    {
      get
      {
        return _minWidth;
      }
      set
      {
        if (_minWidth != value)
        {
          _minWidth = value;
          RaisePropertyChanged(MinWidthPropertyName);
        }
      }
    }

    double _maxWidth = double.PositiveInfinity;
    public const string MaxWidthPropertyName = "MaxWidth";
    public double MaxWidth
    {
      get
      {
        return _maxWidth;
      }
      set
      {
        if (_maxWidth != value)
        {
          _maxWidth = value;
          RaisePropertyChanged(MaxWidthPropertyName);
        }
      }
    }

    double _minHeight = 1;
    public const string MinHeightPropertyName = "MinHeight";
    public double MinHeight
    {
      get
      {
        return _minHeight;
      }
      set
      {
        if (_minHeight != value)
        {
          _minHeight = value;
          RaisePropertyChanged(MinHeightPropertyName);
        }
      }
    }

    double _maxHeight = double.PositiveInfinity;
    public const string MaxHeightPropertyName = "MaxHeight";
    public double MaxHeight
    {
      get
      {
        return _maxHeight;
      }
      set
      {
        if (_maxHeight != value)
        {
          _maxHeight = value;
          RaisePropertyChanged(MaxHeightPropertyName);
        }
      }
    }

    /// <summary>
    /// Friction and restitution have no setters. The constructor always overwrites these
    /// initializers, so their values are fixed from then on.
    /// </summary>
    double _linearFriction = 0.95;
    public double LinearFriction
    {
      get
      {
        return _linearFriction;
      }
    }
    double _angularFriction = 0.95;
    public double AngularFriction
    {
      get
      {
        return _angularFriction;
      }
    }

    double _linearRestitution = 1;
    public double LinearRestitution
    {
      get
      {
        return _linearRestitution;
      }
    }
    double _angularRestitution = 1;
    public double AngularRestitution
    {
      get
      {
        return _angularRestitution;
      }
    }

    /// <summary>
    /// The rotation center defaults to 0.5, 0.5; the constructor replaces it only when a
    /// RotationCenter variable parses.
    /// </summary>
    double _rotationCenterX = 0.5;
    public const string RotationCenterXPropertyName = "RotationCenterX";
    public double RotationCenterX
    {
      get
      {
        return _rotationCenterX;
      }
      set
      {
        if (_rotationCenterX != value)
        {
          _rotationCenterX = value;
          RaisePropertyChanged(RotationCenterXPropertyName);
        }
      }
    }

    double _rotationCenterY = 0.5;
    public const string RotationCenterYPropertyName = "RotationCenterY";
    public double RotationCenterY
    {
      get
      {
        return _rotationCenterY;
      }
      set
      {
        if (_rotationCenterY != value)
        {
          _rotationCenterY = value;
          RaisePropertyChanged(RotationCenterYPropertyName);
        }
      }
    }

    /// <summary>
    /// Velocity is an immutable X, Y pair, so changing it means assigning a new tuple.
    /// </summary>
    Tuple<double, double> _linearVelocity = Tuple.Create<double, double>(0, 0);
    public const string LinearVelocityPropertyName = "LinearVelocity";
    public Tuple<double, double> LinearVelocity
    {
      get
      {
        return _linearVelocity;
      }
      set
      {
        // Compares the components rather than the tuple references, so assigning a new tuple with
        // the same values raises no event. The value must not be null, or reading Item1 throws.
        if (_linearVelocity.Item1 != value.Item1 || _linearVelocity.Item2 != value.Item2)
        {
          _linearVelocity = value;
          RaisePropertyChanged(LinearVelocityPropertyName);
        }
      }
    }

    double _maxLinearSpeed = double.PositiveInfinity;
    public const string MaxLinearSpeedPropertyName = "MaxLinearSpeed";
    public double MaxLinearSpeed
    {
      get
      {
        return _maxLinearSpeed;
      }
      set
      {
        if (_maxLinearSpeed != value)
        {
          _maxLinearSpeed = value;
          RaisePropertyChanged(MaxLinearSpeedPropertyName);
        }
      }
    }

    /// <summary>
    /// Angular velocity starts at 0 and is never read from the region's variables.
    /// </summary>
    double _angularVelocity;
    public const string AngularVelocityPropertyName = "AngularVelocity";
    public double AngularVelocity
    {
      get
      {
        return _angularVelocity;
      }
      set
      {
        if (_angularVelocity != value)
        {
          _angularVelocity = value;
          RaisePropertyChanged(AngularVelocityPropertyName);
        }
      }
    }

    double _maxAngularSpeed = double.PositiveInfinity;
    public const string MaxAngularSpeedPropertyName = "MaxAngularSpeed";
    public double MaxAngularSpeed
    {
      get
      {
        return _maxAngularSpeed;
      }
      set
      {
        if (_maxAngularSpeed != value)
        {
          _maxAngularSpeed = value;
          RaisePropertyChanged(MaxAngularSpeedPropertyName);
        }
      }
    }

    public const string CanSizePropertyName = "CanSize";
    bool _canSize;
    public bool CanSize
    {
      get
      {
        return _canSize;
      }
      set
      {
        if (_canSize != value)
        {
          _canSize = value;
          RaisePropertyChanged(CanSizePropertyName);
        }
      }
    }

    public const string CanZoomPropertyName = "CanZoom";
    bool _canZoom;
    public bool CanZoom
    {
      get
      {
        return _canZoom;
      }
      set
      {
        if (_canZoom != value)
        {
          _canZoom = value;
          RaisePropertyChanged(CanZoomPropertyName);
        }
      }
    }

    public const string CanRotatePropertyName = "CanRotate";
    bool _canRotate;
    public bool CanRotate
    {
      get
      {
        return _canRotate;
      }
      set
      {
        if (_canRotate != value)
        {
          _canRotate = value;
          RaisePropertyChanged(CanRotatePropertyName);
        }
      }
    }
    
    /// <summary>
    /// Written by the constructor only when ZIndexBehavior parses; otherwise it holds the enum's
    /// default value.
    /// </summary>
    RegionManipulationZIndexBehavior _dragZIndexBehavior;
    public const string DragZIndexBehaviorPropertyName = "DragZIndexBehavior";
    public RegionManipulationZIndexBehavior DragZIndexBehavior
    {
      get
      {
        return _dragZIndexBehavior;
      }
      set
      {
        if (_dragZIndexBehavior != value)
        {
          _dragZIndexBehavior = value;
          RaisePropertyChanged(DragZIndexBehaviorPropertyName);
        }
      }
    }

    public const string CanDragPropertyName = "CanDrag";
    bool _canDrag;
    public bool CanDrag
    {
      get
      {
        return _canDrag;
      }
      set
      {
        if (_canDrag != value)
        {
          _canDrag = value;
          RaisePropertyChanged(CanDragPropertyName);
        }
      }
    }
    
    /// <summary>
    /// Multi-touch is needed for any of zoom, size or rotate, while a single touch only drags; a
    /// region with every flag false needs neither.
    /// </summary>
    public bool CanManipulateWithMultiTouch
    {
      get
      {
        return CanZoom || CanSize || CanRotate;
      }
    }

    public bool CanManipulateWithSingleTouch
    {
      get
      {
        return CanDrag;
      }
    }

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Skips building the event arguments when no handler is attached.
    /// </summary>
    protected void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Virtual so a subclass can intercept or extend notifications; it checks for handlers again
    /// because it can also be called directly.
    /// </summary>
    protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, e);
      }
    }

    #endregion
  }
}
