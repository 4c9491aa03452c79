/*
 * Describes a region's border: a color, a non-negative pixel thickness and four independent corner
 * radii. A radius of 0 on every corner means a rectangle, and the sentinel
 * EllipticalCornerRadiusValue marks an elliptical corner. The Set helpers write one value to all
 * four corners through SetUniformCornerRadius, and the Is helpers test the stored fields directly.
 * Color reaches XML as text through ColorHtml, while Name and Id are excluded from XML. Assign,
 * Equals and GetHashCode work on the color, the thickness and the four radii, and ToString builds
 * a short description from the same shape tests.
 */
using System;
using System.Drawing;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>A region's background is usually flat-colored. Borders are an additional
	/// unit of information, which allow the background area's edges to be modified
	/// </summary>
	[Serializable]
	public class FormatTemplateRegionBorder : BaseLevel
	{
		private Color _color = Color.White;
		private int _thickness;
		private Double _cornerRadiusTopLeft;
		private Double _cornerRadiusTopRight;
		private Double _cornerRadiusBottomLeft;
		private Double _cornerRadiusBottomRight;
		private String _id;
		/// <summary>
		/// Stored in a corner to mean elliptical rather than an actual pixel radius; IsElliptical
		/// and ToString look for it by exact equality.
		/// </summary>
		public const Double EllipticalCornerRadiusValue = Double.MaxValue;

		[XmlIgnore]
		public override String Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		/// <summary>
		/// Neither copied by Assign nor compared by Equals.
		/// </summary>
		[XmlIgnore]
		public virtual String Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		[XmlIgnore]
		public virtual Color Color
		{
			get
			{
				return this._color;
			}
			set
			{
				this._color = value;
			}
		}

		/// <summary>
		/// Color itself is XmlIgnore, so this text form is what carries the color through XML save
		/// and load.
		/// </summary>
		[ExternalProperty("property_color")]
		public virtual String ColorHtml
		{
			get
			{
				return ContentManager.Util.Forms.ColorToText(Color);
			}
			set
			{
				Color = ContentManager.Util.Forms.ColorFromText(value);
			}
		}

		[ExternalProperty("property_thickness")]
		public virtual int Thickness
		{
			get
			{
				return this._thickness;
			}
			set
			{
				// Negative values are silently dropped and the previous thickness stays; setting
				// -3 after 2 leaves 2.
				if(0 <= value)
				{
					this._thickness = value;
				}
			}
		}

		[ExternalProperty("property_cornerRadiusTopLeft")]
		public virtual Double CornerRadiusTopLeft
		{
			get
			{
				return this._cornerRadiusTopLeft;
			}
			set
			{
				this._cornerRadiusTopLeft = value;
			}
		}

		[ExternalProperty("property_cornerRadiusTopRight")]
		public virtual Double CornerRadiusTopRight
		{
			get
			{
				return this._cornerRadiusTopRight;
			}
			set
			{
				this._cornerRadiusTopRight = value;
			}
		}

		[ExternalProperty("property_cornerRadiusBottomLeft")]
		public virtual Double CornerRadiusBottomLeft
		{
			get
			{
				return this._cornerRadiusBottomLeft;
			}
			set
			{
				this._cornerRadiusBottomLeft = value;
			}
		}

		[ExternalProperty("property_cornerRadiusBottomRight")]
		public virtual Double CornerRadiusBottomRight
		{
			get
			{
				return this._cornerRadiusBottomRight;
			}
			set
			{
				this._cornerRadiusBottomRight = value;
			}
		}
		/// <summary>Sets rounded corner radius, all corners to the same radius
		/// </summary>
		/// <param name="value">Radius</param>
		public virtual void SetUniformCornerRadius(Double value)
		{
			// The chained assignment writes the backing fields directly, bypassing the individual
			// corner setters.
			this._cornerRadiusTopLeft = this._cornerRadiusTopRight =
				this._cornerRadiusBottomLeft = this._cornerRadiusBottomRight = value;
		}

		/// <summary>
		/// True if Top-Left == Top-Right == Bottom-Left == Bottom-Right
		/// </summary>
		/// <returns>True if all corners have same corner radius</returns>
		public virtual bool IsUniformCornerRadius()
		{
			bool ret = false;
			// Compares each corner to top-left with exact floating-point equality, so 5.0 and
			// 5.0000001 count as different.
			if(
				this._cornerRadiusTopLeft == this._cornerRadiusTopRight &&
				this._cornerRadiusTopLeft == this._cornerRadiusBottomLeft &&
				this._cornerRadiusTopLeft == this._cornerRadiusBottomRight)
			{
				ret = true;
			}

			return ret;
		}
		/// <summary>
		/// True if any corner has value EllipticalCornerRadiusValue
		/// </summary>
		/// <returns>True if any corner is elliptical</returns>
		public virtual bool IsElliptical()
		{
			bool ret = false;
			// One elliptical corner is enough; radii (0,0,0,MaxValue) count as elliptical.
			if(
				this._cornerRadiusTopLeft == EllipticalCornerRadiusValue||
				this._cornerRadiusTopRight == EllipticalCornerRadiusValue ||
				this._cornerRadiusBottomLeft == EllipticalCornerRadiusValue ||
				this._cornerRadiusBottomRight == EllipticalCornerRadiusValue)
			{
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Sets all corners to EllipticalCornerRadiusValue
		/// </summary>
		public virtual void SetElliptical()
		{
			this.SetUniformCornerRadius(EllipticalCornerRadiusValue);
			return;
		}
		/// <summary>
		/// True if all corners are 0
		/// </summary>
		/// <returns>True if no radius</returns>
		public virtual bool IsRectangular()
		{
			bool ret = false;
			// All four must be exactly zero; -0.0 also passes because it compares equal to 0.
			if(
				this._cornerRadiusTopLeft == 0 &&
				this._cornerRadiusTopRight == 0 &&
				this._cornerRadiusBottomLeft == 0 &&
				this._cornerRadiusBottomRight == 0)
			{
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Sets all corners to 0
		/// </summary>
		public virtual void SetRectangular()
		{
			this.SetUniformCornerRadius(0);
			return;
		}

		public override void Assign(object source)
		{
			// Self-assignment returns before base.Assign runs.
			if (this == source) { return; }

			base.Assign(source);
			// The cast requires source to be a FormatTemplateRegionBorder or a subclass of it.
			FormatTemplateRegionBorder border = (FormatTemplateRegionBorder)source;
			this.Color = border.Color;
			this.Thickness = border.Thickness;
			this.CornerRadiusTopLeft = border.CornerRadiusTopLeft;
			this.CornerRadiusTopRight = border.CornerRadiusTopRight;
			this.CornerRadiusBottomLeft = border.CornerRadiusBottomLeft;
			this.CornerRadiusBottomRight = border.CornerRadiusBottomRight;
		}

		public override bool Equals(Object obj)
		{
			// Requires the exact same runtime type, so a subclass never equals a base border; Name
			// and Id are not compared.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			FormatTemplateRegionBorder border = (FormatTemplateRegionBorder)obj;

			if (Color != border.Color ||
				Thickness != border.Thickness ||
				CornerRadiusTopLeft != border.CornerRadiusTopLeft ||
				CornerRadiusTopRight != border.CornerRadiusTopRight ||
				CornerRadiusBottomLeft != border.CornerRadiusBottomLeft ||
				CornerRadiusBottomRight != border.CornerRadiusBottomRight)
			{

				return false;
			}
			return true;
		}

		/// <summary>
		/// ORs together the hash codes of the six fields Equals compares, so equal borders always
		/// get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			// this returns a hash code value based on the values of the instance variables
			return Color.GetHashCode() |
				Thickness.GetHashCode() |
				CornerRadiusTopLeft.GetHashCode() |
				CornerRadiusTopRight.GetHashCode() |
				CornerRadiusBottomLeft.GetHashCode() |
				CornerRadiusBottomRight.GetHashCode();
		}

		public override String ToString()
		{
			String ret = Color.ToString() + ", " + Thickness.ToString() + " px thick, ";
			// Shape tests run in this order: all-zero wins as rectangle, then any elliptical
			// corner reads as circle, else the rounded case applies.
			if(IsRectangular())
			{
				ret += "rectangle";
			}
			else if(IsElliptical())
			{
				ret += "circle";
			}
			else
			{
				ret += "rounded ";
				// White, 2 px and radius 5 everywhere give "Color [White], 2 px thick, rounded 5
				// px"; radii 1, 2, 3 and 4 give "rounded (1,2,3,4) px".
				if(IsUniformCornerRadius())
				{
					ret += _cornerRadiusTopLeft.ToString();
				}
				else
				{
					ret += String.Format("({0},{1},{2},{3})",
						_cornerRadiusTopLeft, _cornerRadiusTopRight,
						_cornerRadiusBottomLeft, _cornerRadiusBottomRight);
				}
				ret += " px";
			}

			return ret;
		}
	}
}
