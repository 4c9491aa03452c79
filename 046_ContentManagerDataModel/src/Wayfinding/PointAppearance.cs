using System;
using System.Drawing;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents how to show the end point of a route on the map.
    /// </summary>
    [global::System.Serializable]
    public class PointAppearance : BaseLevel, ICloneable
    {
        /// <summary>
        /// How a route end point looks: shape, size, fill color and frame.
        /// </summary>
        public PointAppearance() : base()
        {
        }

        #region Shape

        private MarkerShape _shape;
        /// <summary>
        /// Gets or sets the shape.
        /// </summary>
        [XmlIgnore]
        public virtual MarkerShape Shape
        {
            get
            {
                return _shape;
            }
            set
            {
                _shape = value;
            }
        }

        /// <summary>
        /// Gets or sets the shape for serialization.
        /// </summary>
        [XmlElement("Shape")]
        public virtual string SerializableShape
        {
            get
            {
                return Shape.ToString();
            }
            set
            {
                // An unknown or empty shape name falls back to MarkerShape.None.
                _shape = EnumUtils.Convert(this, value, MarkerShape.None);
            }
        }

        #endregion Shape

        #region Size

        private int _size;
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public virtual int Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        #endregion Size

        #region Color

        /// <summary>
        /// The color is stored as text so XML serialization can write it; it defaults to
        /// CornflowerBlue.
        /// </summary>
        private string _colorHtml = Forms.ColorToText(Color.CornflowerBlue);

        /// <summary>
        /// Gets or sets the color as an HTML string in alpha-red-green-blue format.
        /// </summary>
        [XmlElement("Color")]
        public virtual string ColorHtml
        {
            get
            {
                return this._colorHtml;
            }
            set
            {
                this._colorHtml = value;
            }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        [XmlIgnore]
        public virtual Color Color
        {
            get
            {
                // The text is parsed on every read, so an invalid stored value surfaces when Color
                // is read.
                return Forms.ColorFromText(this.ColorHtml);
            }
            set
            {
                this.ColorHtml = Forms.ColorToText(value);
            }
        }

        private bool _colorIsPathColor;
        /// <summary>
        /// Gets or sets whether the marker color should simply match
        /// that of the last path followed.
        /// </summary>
        public virtual bool ColorIsPathColor
        {
            get
            {
                return _colorIsPathColor;
            }
            set
            {
                _colorIsPathColor = value;
            }
        }

        #endregion Color

        #region Frame Color

        /// <summary>
        /// The frame color defaults to black.
        /// </summary>
        private string _frameColorHtml = Forms.ColorToText(Color.Black);

        /// <summary>
        /// Gets or sets the frame color as an HTML string in alpha-red-green-blue format.
        /// </summary>
        [XmlElement("FrameColor")]
        public virtual string FrameColorHtml
        {
            get
            {
                return this._frameColorHtml;
            }
            set
            {
                this._frameColorHtml = value;
            }
        }

        /// <summary>
        /// Gets or sets the frame color.
        /// </summary>
        [XmlIgnore]
        public virtual Color FrameColor
        {
            get
            {
                return Forms.ColorFromText(this.FrameColorHtml);
            }
            set
            {
                this.FrameColorHtml = Forms.ColorToText(value);
            }
        }
        #endregion Frame Color

        #region Frame Thickness

        private int _frameThickness;
        /// <summary>
        /// Gets or sets the thickness of the marker frame.
        /// </summary>
        public virtual int FrameThickness
        {
            get
            {
                return _frameThickness;
            }
            set
            {
                _frameThickness = value;
            }
        }
        #endregion Frame Thickness

        #region Overrides

        /// <summary>
        /// Determines whether the specified <see cref="PointAppearance" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The PointAppearance to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as PointAppearance;
            if (that == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;

            // Colors are compared as parsed Color values, so two text forms of the same color are
            // equal.
            return
                this.Color == that.Color &&
                this.ColorIsPathColor == that.ColorIsPathColor &&
                this.FrameColor == that.FrameColor &&
                this.FrameThickness == that.FrameThickness &&
                this.Shape == that.Shape &&
                this.Size == that.Size;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            return ZalvaTro.Base.HashHelper.GetHashCode(
                this.Color,
                this.ColorIsPathColor,
                this.FrameColor,
                this.FrameThickness,
                this.Shape,
                this.Size);
        }

        public override void Assign(object source)
        {
            if (object.ReferenceEquals(this, source)) return;
            base.Assign(source);

            var s = (PointAppearance)source;
            // Colors are copied through the Color setters, so the stored text is rebuilt in
            // normalized form.
            Color = s.Color;
            ColorIsPathColor = s.ColorIsPathColor;
            FrameColor = s.FrameColor;
            FrameThickness = s.FrameThickness;
            Shape = s.Shape;
            Size = s.Size;
        }

        #endregion Overrides
    }

}
