/*
 * Describes a label frame as a frame type plus border and background colors, and converts it to
 * and from the data model's EventListLabelFrame subclasses. A frame type of None stands for no
 * frame. It maps to a null frame, compares equal to any other None regardless of colors, and
 * hashes and prints without its colors.
 */
using System;
using System.Drawing;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class FieldFrameInfo
{
    public FieldFrameType FrameType { get; set; }
    /// <summary>
    /// These defaults are used by the parameterless constructor and by FromFrame when the frame is
    /// null.
    /// </summary>
    public Color BorderColor { get; set; } = Color.Black;
    public Color BackgroundColor { get; set; } = Color.Transparent;
    
    public FieldFrameInfo() { }
    
    public FieldFrameInfo(FieldFrameType frameType, Color borderColor, Color backgroundColor)
    {
        FrameType = frameType;
        BorderColor = borderColor;
        BackgroundColor = backgroundColor;
    }

    public override bool Equals(object? obj)
    {
        if (obj is not FieldFrameInfo info)
        {
            return false;
        }

        // Two None frames match whatever their colors. Otherwise the type and both colors must all
        // be equal.
        return (FrameType == FieldFrameType.None && info.FrameType == FieldFrameType.None) 
               || (FrameType == info.FrameType && BorderColor == info.BorderColor && BackgroundColor == info.BackgroundColor);
    }

    public override int GetHashCode()
    {
        // Every None value hashes alike, which keeps it consistent with Equals ignoring colors for
        // None.
        return FrameType == FieldFrameType.None ? FieldFrameType.None.GetHashCode() : HashHelper.GetHashCode(FrameType, BorderColor, BackgroundColor);
    }

    public override string ToString()
    {
        string info = FrameType.ToString();
        if (FrameType != FieldFrameType.None)
        {
            info += ";Border:" + BorderColor.ToString() + ";Background:" + BackgroundColor.ToString();
        }
        return info;
    }

    public DataModel.EventListLabelFrame? ToFrame()
    {
        // Casting the first non-null arm to the base class gives the switch expression that type,
        // so the other arms convert to it. An enum value outside the four listed throws.
        var frame = FrameType switch
        {
            FieldFrameType.None      => null,
            FieldFrameType.Circle    => (DataModel.EventListLabelFrame)new DataModel.CircleLabelFrame(),
            FieldFrameType.Rectangle => new DataModel.RectangleLabelFrame(),
            FieldFrameType.Square    => new DataModel.SquareLabelFrame(),
            _                        => throw new InvalidOperationException("Unknown FrameType value " + FrameType.ToString()),
        };

        if (frame != null)
        {
            frame.BorderColor = BorderColor;
            frame.BackColor = BackgroundColor;
        }

        return frame;
    }
    
    public static FieldFrameInfo FromFrame(DataModel.EventListLabelFrame? frame)
    {
        // A null frame yields None with the default black border and transparent background.
        if (frame == null)
        {
            return new FieldFrameInfo
            {
                FrameType = FieldFrameType.None
            };
        }
        
        // Any subclass other than the three listed throws ArgumentException.
        var frameType = frame switch
        {
            DataModel.CircleLabelFrame    => FieldFrameType.Circle,
            DataModel.RectangleLabelFrame => FieldFrameType.Rectangle,
            DataModel.SquareLabelFrame    => FieldFrameType.Square,
            _                             => throw new ArgumentException("Unknown frame value " + frame),
        };

        return new FieldFrameInfo
        {
            FrameType = frameType,
            BackgroundColor = frame.BackColor,
            BorderColor = frame.BorderColor
        };
    }
}
