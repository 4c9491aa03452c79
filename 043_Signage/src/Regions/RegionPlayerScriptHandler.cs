/*
 * Interprets script statements aimed at a region player, turning each recognised method name into
 * a call on the player or a change to its runtime property set. Execute matches the method name,
 * checks the argument count, and hands the raw string arguments to a typed setter. That setter
 * parses them and writes the matching property on RegionPlayerPropertySet, whose change
 * notifications then reach any listeners. Wrong argument counts and unparsable values log a
 * warning and make Execute return false. Unmatched methods are offered to the player's
 * RaiseScriptRequested, and a warning is written only if that also declines them.
 */
using System;
using System.Globalization;
using ContentManager.DataModel;
using ZalvaTro.Base;
using static Logging;
using Signage.Contents;
using Signage.Scripts;

namespace Signage.Regions
{
  class RegionPlayerScriptHandler
  {
    /// <summary>
    /// The player this handler acts for; it supplies the runtime property set and receives the
    /// playback calls.
    /// </summary>
    private readonly RegionPlayer _player;

    /// <summary>
    /// Fetches the property set from the player on every access, so the handler works on whatever
    /// set the player holds at that moment.
    /// </summary>
    private RegionPlayerPropertySet RuntimeProperties
    {
      get
      {
        return _player.RuntimeProperties;
      }
    }

    public RegionPlayerScriptHandler(RegionPlayer player)
    {
      _player = player;
    }

    /// <summary>
    /// Returns true only when the statement was carried out, so false signals an unknown method or
    /// bad arguments. Names are tested in order and the first match wins.
    /// </summary>
    internal bool Execute(ScriptStatement statement)
    {
      bool scriptHandled = false;

      if (statement.MethodEquals("PlayContent"))
      {
        // PlayContent takes a content argument and an optional block ID; with one argument the
        // block ID is null. Example: PlayContent(a, b) passes a and b, while PlayContent(a) passes
        // a and null.
        if (statement.ArgCountEquals(1) || statement.ArgCountEquals(2))
        {
          string blockIDToPlay = statement.ArgCountEquals(2) ? statement.Args[1] : null;
          scriptHandled = _player.PlayContentFromScript(statement.Args[0], blockIDToPlay);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to PlayContent.");
        }
      }
      else if (statement.MethodEquals("Seek"))
      {
        scriptHandled = ExecuteSeek(statement);
      }
      else if (statement.MethodEquals("Start"))
      {
        // Start and End do not check the argument count; any arguments are ignored and the
        // statement counts as handled.
        _player.StartRegion();
        scriptHandled = true;
      }
      else if (statement.MethodEquals("End"))
      {
        _player.EndRegion();
        scriptHandled = true;
      }
      else if (statement.MethodEquals("SetCanZoom"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetCanZoom(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanZoom.");
        }
      }
      else if (statement.MethodEquals("SetCanRotate"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetCanRotate(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanRotate.");
        }
      }
      else if (statement.MethodEquals("SetCanSize"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetCanSize(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanSize.");
        }
      }
      else if (statement.MethodEquals("SetCanDrag"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetCanDrag(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanDrag.");
        }
      }
      else if (statement.MethodEquals("SetLeft"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetLeft(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetLeft.");
        }
      }
      else if (statement.MethodEquals("SetRight"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetRight(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetRight.");
        }
      }
      else if (statement.MethodEquals("SetTop"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetTop(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetTop.");
        }
      }
      else if (statement.MethodEquals("SetBottom"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetBottom(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetBottom.");
        }
      }
      else if (statement.MethodEquals("SetWidth"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetWidth(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetWidth.");
        }
      }
      else if (statement.MethodEquals("SetHeight"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetHeight(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetHeight.");
        }
      }
      else if (statement.MethodEquals("SetAngle"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetAngle(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetAngle.");
        }
      }
      else if (statement.MethodEquals("SetLinearVelocity"))
      {
        // SetLinearVelocity is the only setter here that takes two arguments, X then Y.
        if (statement.ArgCountEquals(2))
        {
          scriptHandled = SetLinearVelocity(statement.Args[0], statement.Args[1]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetLinearVelocity.");
        }
      }
      else if (statement.MethodEquals("SetAngularVelocity"))
      {
        if (statement.ArgCountEquals(1))
        {
          scriptHandled = SetAngularVelocity(statement.Args[0]);
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetAngularVelocity.");
        }
      }
      else if (statement.MethodEquals("ClearLeft"))
      {
        // Clear methods take no arguments; they restore the values recorded at construction, or
        // unset Right and Bottom.
        if (statement.ArgCountEquals(0))
        {
          RuntimeProperties.ClearLeft();
          scriptHandled = true;
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearLeft.");
        }
      }
      else if (statement.MethodEquals("ClearRight"))
      {
        if (statement.ArgCountEquals(0))
        {
          RuntimeProperties.ClearRight();
          scriptHandled = true;
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearRight.");
        }
      }
      else if (statement.MethodEquals("ClearTop"))
      {
        if (statement.ArgCountEquals(0))
        {
          RuntimeProperties.ClearTop();
          scriptHandled = true;
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearTop.");
        }
      }
      else if (statement.MethodEquals("ClearBottom"))
      {
        if (statement.ArgCountEquals(0))
        {
          RuntimeProperties.ClearBottom();
          scriptHandled = true;
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearBottom.");
        }
      }
      else if (statement.MethodEquals("ClearWidth"))
      {
        if (statement.ArgCountEquals(0))
        {
          RuntimeProperties.ClearWidth();
          scriptHandled = true;
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearWidth.");
        }
      }
      else if (statement.MethodEquals("ClearHeight"))
      {
        if (statement.ArgCountEquals(0))
        {
          RuntimeProperties.ClearHeight();
          scriptHandled = true;
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearHeight.");
        }
      }
      else if (statement.MethodEquals("ClearAngle"))
      {
        if (statement.ArgCountEquals(0))
        {
          RuntimeProperties.ClearAngle();
          scriptHandled = true;
        }
        else
        {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearAngle.");
        }
      }
      else
      {
        // Unrecognised methods are passed up through the player so other handlers get a chance;
        // the warning is logged only when none of them accepts the statement.
        scriptHandled = _player.RaiseScriptRequested(statement);

        if (!scriptHandled)
        {
          Logger.WarnFormat("Region player didn't understand script invocation \"{0}\".",statement.Method);
        }
      }

      return scriptHandled;
    }

    /// <summary>
    /// Seek needs at least one argument. The whole argument list is passed to
    /// ScriptHandler.ParseCanWrap, with true as its second argument, to get the wrap flag.
    /// </summary>
    private bool ExecuteSeek(ScriptStatement statement)
    {
      if (statement.ArgCountEquals(0))
      {
        Logger.Warn("RegionPlayer: Incorrect number of arguments passed to Seek.");
        return false;
      }
      string whereToSeek = statement.Args[0];
      bool canWrap = ScriptHandler.ParseCanWrap(statement.Args, true);

      // The target is matched case-insensitively. "first" restarts the sequence and ignores the
      // wrap flag, "prev", "back" and "rew" step backward, and "forth", "next" and "ff" step
      // forward. Example: Seek("FF") lowercases to "ff" and calls Advance.
      switch (whereToSeek.ToLowerInvariant())
      {
        case "first":
          _player.RestartSequence();
          return true;
        case "prev":
        case "back":
        case "rew":
          _player.Rewind(canWrap);
          return true;
        case "forth":
        case "next":
        case "ff":
          _player.Advance(canWrap);
          return true;
        default:
          Logger.WarnFormat("RegionPlayer: Didn't understand Seek argument \"{0}\". Ignoring request.", whereToSeek);
          return false;
      }
    }

    /// <summary>
    /// Boolean.TryParse accepts only true or false, in any letter case. Values such as 1 or yes are
    /// rejected with a warning and leave the property unchanged; the other flag setters follow the
    /// same rule.
    /// </summary>
    internal bool SetCanRotate(string argValue)
    {
      bool val;
      if (!Boolean.TryParse(argValue, out val))
      {
        Logger.Warn("Script error. Unable to set CanRotate. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.CanRotate = val;
      return true;
    }

    internal bool SetCanDrag(string argValue)
    {
      bool val;
      if (!Boolean.TryParse(argValue, out val)) {
        Logger.Warn("Script error. Unable to set CanDrag. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.CanDrag = val;
      return true;
    }

    internal bool SetCanZoom(string argValue)
    {
      bool val;
      if (!Boolean.TryParse(argValue, out val)) {
        Logger.Warn("Script error. Unable to set CanZoom. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.CanZoom = val;
      return true;
    }

    internal bool SetCanSize(string argValue)
    {
      bool val;
      if (!Boolean.TryParse(argValue, out val)) {
        Logger.Warn("Script error. Unable to set CanSize. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.CanSize = val;
      return true;
    }

    /// <summary>
    /// Parsing uses the invariant culture with Float and AllowThousands, so a period is the decimal
    /// point, commas are group separators and exponents are allowed. Example: "1,250.5" gives
    /// 1250.5 and "1e3" gives 1000. The same rules apply to every double setter below.
    /// </summary>
    internal bool SetLeft(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set Left. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.Left = val;
      return true;
    }

    /// <summary>
    /// Any finite value gives the region a defined right edge, so HasRight becomes true; ClearRight
    /// is the way to unset it again.
    /// </summary>
    internal bool SetRight(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set Right. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.Right = val;
      return true;
    }

    internal bool SetTop(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set Top. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.Top = val;
      return true;
    }

    internal bool SetBottom(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set Bottom. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.Bottom = val;
      return true;
    }

    /// <summary>
    /// Width and Height are stored as parsed, because the property set applies no MinWidth,
    /// MaxWidth, MinHeight or MaxHeight check.
    /// </summary>
    internal bool SetWidth(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set Width. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.Width = val;
      return true;
    }

    internal bool SetHeight(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set Height. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.Height = val;
      return true;
    }

    internal bool SetAngle(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set Angle. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.Angle = val;
      return true;
    }

    /// <summary>
    /// Each argument may be "*" to keep that component of the current velocity. Example: with a
    /// current velocity of (2, 5), SetLinearVelocity("*", "3") produces (2, 3). The new tuple is
    /// assigned only after both parts succeed, so a bad Y leaves the velocity untouched even if X
    /// parsed.
    /// </summary>
    internal bool SetLinearVelocity(string argX, string argY)
    {

      double valX;
      if (argX == "*")
      {
        // Retain previous
        valX = RuntimeProperties.LinearVelocity.Item1;
      } 
      else if (!Double.TryParse(argX, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out valX))
      {
        Logger.Warn("Script error. Unable to set LinearVelocity. X argument value \"" + argX + "\" not understood.");
        return false;
      }

      double valY;
      if (argY == "*")
      {
        // Retain previous
        valY = RuntimeProperties.LinearVelocity.Item2;
      }
      else if (!Double.TryParse(argY, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out valY))
      {
        Logger.Warn("Script error. Unable to set LinearVelocity. Y argument value \"" + argY +
                    "\" not understood.");
        return false;
      }

      RuntimeProperties.LinearVelocity = Tuple.Create<double, double>(valX, valY);
      return true;
    }

    /// <summary>
    /// Angular velocity uses the same invariant-culture parsing as the position setters.
    /// </summary>
    internal bool SetAngularVelocity(string argValue)
    {
      double val;
      if (!Double.TryParse(argValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) {
        Logger.Warn("Script error. Unable to set AngularVelocity. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.AngularVelocity = val;
      return true;
    }

    /// <summary>
    /// Unlike the double setters, this uses Int32.TryParse with its default style and the current
    /// culture, so a decimal such as "2.5" fails.
    /// </summary>
    internal bool SetZIndex(string argValue)
    {
      int val;
      if (!Int32.TryParse(argValue, out val)) {
        Logger.Warn("Script error. Unable to set ZIndex. Argument value \"" + argValue + "\" not understood.");
        return false;
      }
      RuntimeProperties.ZIndex = val;
      return true;
    }
  }
}
