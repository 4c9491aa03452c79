/*
 * Stores a transition's settings as string attributes keyed by name and turns them into typed
 * values: duration, direction, clipping, and acceleration and deceleration ratios. Each typed
 * getter reads its attribute, parses numbers with the invariant culture, and falls back to a
 * default when the text is missing or invalid, logging a warning for invalid text. Each setter
 * writes text back through SetAttribute, which also reports the change to MarkChanged. XML sees
 * the attributes as an array of key and value pairs. TransitionMetadata builds a fixed catalog of
 * transition kinds, with flags for what each supports and how it renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime;
using System.Runtime.InteropServices;

using ZalvaTro.Base;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	[Serializable()]
	public class TransitionData : BaseLevel
	{
		public TransitionData() : base()
		{
		}

		/// <summary>
		/// Shared, writable one-second default used whenever Duration cannot produce a value;
		/// changing it affects every instance.
		/// </summary>
		public static TimeSpan DefaultDuration = TimeSpan.FromSeconds(1);

		/// <summary>
		/// Replacing the dictionary through this setter keeps whatever comparer the new dictionary
		/// has, while the field initializer and Assign use Event.Comparer.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_transitionAttributes")]
		public virtual IDictionary<string, string> Attributes
		{
			get { return _attributes; }
			set { _attributes = value; }
		}

		/// <summary>
		/// XML form of Attributes: each entry becomes a two-element array, key then value, in the
		/// dictionary's enumeration order.
		/// </summary>
		[XmlArray("Attributes")]
		public virtual string[][] SerializedAttributes
		{
			get
			{
				var list = new string[_attributes.Keys.Count][];
				int index = 0;
				foreach (var key in _attributes.Keys)
				{
					var value = _attributes[key];
					list[index] = new string[] { key, value };
					index++;
				}
				return list;
			}
			set
			{
				// Clears first so deserialized pairs replace the table rather than merge into it;
				// null leaves it empty. Each pair needs at least two elements, and a repeated key
				// keeps its last value.
				_attributes.Clear();
				if (value != null)
				{
					foreach (var pair in value)
					{
						var key = pair[0];
						var val = pair[1];
						_attributes[key] = val;
					}
				}
			}
		}

		private IDictionary<string, string> _attributes = new Dictionary<string, string>(Event.Comparer);

		public virtual bool TryGetAttributeValue(string name, out string value)
		{
			return _attributes.TryGetValue(name, out value);
		}

		[XmlIgnore]
		public virtual TimeSpan Duration
		{
			// Seconds are parsed as a float with the invariant culture, so "2.5" gives 2.5 seconds
			// in any locale. A missing, unparsable or negative value logs a warning and yields
			// DefaultDuration, while zero passes and gives a zero-length span.
			get
			{
				string durationText;
				if (!TryGetAttributeValue("Duration", out durationText)) {
					Logging.Logger.Warn("Transition duration not supplied. Using default.");
					return DefaultDuration;
				}

				double durationSeconds;
				if (!double.TryParse(durationText, NumberStyles.Float, I18n.InvariantCulture, out durationSeconds)) {
					Logging.Logger.Warn(String.Format("Couldn't parse transition duration '{0}'. Using default.", durationText));
					return DefaultDuration;
				}
				if (durationSeconds < 0) {
					Logging.Logger.Warn(String.Format("Invalid transition duration '{0}'. Using default.", durationText));
					return DefaultDuration;
				}

				return TimeSpan.FromSeconds(durationSeconds);
			}
		}

		public virtual void SetDuration(TimeSpan value)
		{
			// Stores seconds as invariant text, so 2.5 s is stored as "2.5", while MarkChanged
			// receives the TimeSpan form "00:00:02.5000000".
			SetAttribute("Duration", value.TotalSeconds.ToString(I18n.InvariantCulture), value.ToString());
		}

		public virtual void SetAttribute(string key, string value)
		{
			SetAttribute(key, value, value);
		}

		/// <summary>
		/// Writes through the virtual Attributes property and then calls MarkChanged with the key;
		/// markedValue lets the reported text differ from the stored one.
		/// </summary>
		public virtual void SetAttribute(string key, string attValue, string markedValue)
		{
			Attributes[key] = attValue;
			MarkChanged(key, markedValue);
		}

		/// <summary>
		/// Parses case-insensitively, so "upperleft" matches UpperLeft, and the caller's default
		/// covers a missing or unparsable value. Enum.TryParse also accepts numeric text, including
		/// numbers that name no member.
		/// </summary>
		public virtual TransitionDirection Direction(TransitionDirection defaultDirection)
		{
			string directionText;
			if (!TryGetAttributeValue("Direction", out directionText))
			{
				Logging.Logger.Warn("Transition direction not supplied. Using default.");
				return defaultDirection;
			}

			TransitionDirection direction;
			if (!Enum.TryParse(directionText, true, out direction))
			{
				Logging.Logger.Warn(String.Format("Couldn't parse transition direction '{0}'. Using default.", directionText));
				return defaultDirection;
			}

			return direction;
		}

		public virtual void SetDirection(TransitionDirection value)
		{
			// Stores the member name, such as "UpperLeft", which Direction parses back.
			SetAttribute("Direction", value.ToString());
		}

		/// <summary>
		/// Gives display text with spaces for the nine listed directions and throws
		/// ArgumentException for any other value.
		/// </summary>
		public static string DirectionToString(TransitionDirection direction)
		{
			switch (direction)
			{
				case TransitionDirection.Random: return "Random";
				case TransitionDirection.Left: return "Left";
				case TransitionDirection.UpperLeft: return "Upper left";
				case TransitionDirection.Up: return "Up";
				case TransitionDirection.UpperRight: return "Upper right";
				case TransitionDirection.Right: return "Right";
				case TransitionDirection.LowerRight: return "Lower right";
				case TransitionDirection.Down: return "Down";
				case TransitionDirection.LowerLeft: return "Lower left";
			}

			throw new ArgumentException("Unknown transition direction: '" + direction.ToString());
		}

		/// <summary>
		/// A missing attribute means not clipped, with no warning. Boolean.TryParse accepts "true"
		/// or "false" in any case, which matches the "True" or "False" that SetIsClipped writes.
		/// </summary>
		public virtual bool IsClipped()
		{
			string clipText;
			if (!TryGetAttributeValue("IsClipped", out clipText))
			{
				return false;
			}

			bool clipped;
			if (!Boolean.TryParse(clipText, out clipped))
			{
				Logging.Logger.Warn(String.Format("Couldn't parse IsClipped text '{0}'. Using default.", clipText));
				return false;
			}
			return clipped;
		}

		public virtual void SetIsClipped(bool value)
		{
			SetAttribute("IsClipped", value.ToString());
		}

		/// <summary>
		/// Returns the stored ratio only if it parses and lies in [0, 1]; otherwise it returns 0,
		/// with a warning for bad text and silently when the attribute is absent. The rule that the
		/// two ratios sum to at most 1 is applied only in GetAccelerationRatios and the setters.
		/// </summary>
		public virtual double AccelerationRatio()
		{
			string accelerationText;
			if (TryGetAttributeValue("AccelerationRatio", out accelerationText))
			{
				double acceleration;
				if (!Double.TryParse(accelerationText, NumberStyles.Float, I18n.InvariantCulture, out acceleration))
				{
					Logging.Logger.Warn(String.Format("Couldn't parse acceleration ratio '{0}'. Using default.", accelerationText));
					acceleration = 0;
				} else if (acceleration < 0.0 || acceleration > 1.0)
				{
					Logging.Logger.Warn(String.Format("Invalid acceleration ratio '{0}'. Using default.", accelerationText));
					acceleration = 0;
				}
				return acceleration;
			}
			return 0;
		}

		public virtual void SetAccelerationRatios(double acceleration, double deceleration)
		{
			// Clamping and rescaling before storing keeps both saved ratios within [0, 1] with a
			// sum of at most 1, so passing 0.8 and 0.6 stores about 0.571 and 0.429. Each
			// SetAttribute call reports its own change.
			EnsureAccelerationRatiosAreSane(ref acceleration, ref deceleration);

			SetAttribute("AccelerationRatio", acceleration.ToString(I18n.InvariantCulture));
			SetAttribute("DecelerationRatio", deceleration.ToString(I18n.InvariantCulture));
		}

		public virtual void SetAccelerationRatio(double acceleration)
		{
			// Reads the current deceleration and stores both ratios again, so a new acceleration
			// can shrink the stored deceleration: with deceleration 0.6, setting 0.8 saves about
			// 0.571 and 0.429.
			SetAccelerationRatios(acceleration, DecelerationRatio());
		}

		public virtual void SetDecelerationRatio(double deceleration)
		{
			// Mirror of SetAccelerationRatio: the stored acceleration is read back and may be
			// rescaled along with the new deceleration.
			SetAccelerationRatios(AccelerationRatio(), deceleration);
		}

		public virtual void GetAccelerationRatios(out double acceleration, out double deceleration)
		{
			acceleration = AccelerationRatio();
			deceleration = DecelerationRatio();
			// Each ratio is first checked on its own and then the pair is normalized, so attribute
			// text of 0.7 and 0.7 yields 0.5 and 0.5.
			EnsureAccelerationRatiosAreSane(ref acceleration, ref deceleration);
		}

		/// <summary>
		/// Clamps each value to [0, 1]; if the sum then exceeds 1, both are divided by it, which
		/// keeps their proportion and makes the sum exactly 1. For example, 1.5 and 0.5 clamp to 1
		/// and 0.5, the sum is 1.5, and the results are about 0.667 and 0.333.
		/// </summary>
		public static void EnsureAccelerationRatiosAreSane(ref double acceleration, ref double deceleration)
		{
			if (acceleration < 0.0) acceleration = 0;
			else if (acceleration > 1.0) acceleration = 1;
			if (deceleration < 0.0) deceleration = 0;
			else if (deceleration > 1.0) deceleration = 1;

			var sum = acceleration + deceleration;
			if (sum > 1)
			{
				acceleration = acceleration / sum;
				deceleration = deceleration / sum;
			}
		}

		/// <summary>
		/// Same rules as AccelerationRatio, applied to the DecelerationRatio attribute.
		/// </summary>
		public virtual double DecelerationRatio()
		{
			string decelerationText;
			if (TryGetAttributeValue("DecelerationRatio", out decelerationText))
			{
				double deceleration;
				if (!Double.TryParse(decelerationText, NumberStyles.Float, I18n.InvariantCulture, out deceleration))
				{
					Logging.Logger.Warn(String.Format("Couldn't parse deceleration ratio '{0}'. Using default.", decelerationText));
					deceleration = 0;
				} else if (deceleration < 0.0 || deceleration > 1.0)
				{
					Logging.Logger.Warn(String.Format("Invalid deceleration ratio '{0}'. Using default.", decelerationText));
					deceleration = 0;
				}
				return deceleration;
			}
			return 0;
		}

		/// <summary>
		/// Two objects are equal when both are TransitionData with the same Name and matching
		/// attribute dictionaries. Other types, including null, give false before the reference
		/// check.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as TransitionData;

			if (other == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			return this.Name.Equals(other.Name) &&
					EqualsHelpers.DictionaryEquals(this.Attributes, other.Attributes);
		}

		/// <summary>
		/// Only Attributes feed the hash; Name is part of Equals but is left out here.
		/// </summary>
		public override int GetHashCode()
		{
			return 4242 ^
					EqualsHelpers.DictionaryGetHashCode(this.Attributes);
		}

		/// <summary>
		/// Copies Name and a fresh attribute dictionary with Event.Comparer, so later edits to
		/// either object's table do not reach the other. The copy bypasses SetAttribute, so
		/// MarkChanged is not called for each key, and a source that is not TransitionData throws
		/// on the cast.
		/// </summary>
		public override void Assign(object source)
		{
			if (this != source)
			{
				TransitionData other = (TransitionData)source;
				this.Name = other.Name;
				this.Attributes = new Dictionary<string, string>(other.Attributes, Event.Comparer);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public virtual bool IsFlyOut
		{
			// Matches the Slide entry's name ignoring case, so "slide" counts, and only when
			// IsClipped() returns false.
			get { return String.Equals(Name, TransitionMetadata.Slide.Name, StringComparison.CurrentCultureIgnoreCase) && !IsClipped(); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public virtual bool IsFade
		{
			get { return String.Equals(Name, TransitionMetadata.Fade.Name, StringComparison.CurrentCultureIgnoreCase); }
		}
	}

	/// <summary>
	/// Fixed catalog of transition kinds. The constructor is private, so every instance is one of
	/// the static fields set in the static constructor.
	/// </summary>
	public class TransitionMetadata
	{
		public readonly string Name;

		static TransitionMetadata()
		{
			// The static constructor creates each entry, changes flags away from the constructor
			// defaults, and then fills _all in display order.
			_all = new List<TransitionMetadata>();

			None = new TransitionMetadata("None");

			BandedSwirl = new TransitionMetadata("Banded Swirl");
			Blinds = new TransitionMetadata("Blinds");
			Blood = new TransitionMetadata("Blood");
			CircleReveal = new TransitionMetadata("Circle Reveal");
			CircleStretch = new TransitionMetadata("Circle Stretch");
			CircularBlur = new TransitionMetadata("Circular Blur");
			CloudReveal = new TransitionMetadata("Cloud Reveal");
			Crumble = new TransitionMetadata("Crumble");
			Dissolve = new TransitionMetadata("Dissolve");
			DropFade = new TransitionMetadata("Drop Fade");
			Fade = new TransitionMetadata("Fade");
			LeastBright = new TransitionMetadata("Least Bright");
			LineReveal = new TransitionMetadata("Line Reveal");
			MostBright = new TransitionMetadata("Most Bright");
			Pixelate = new TransitionMetadata("Pixelate");
			PixelateIn = new TransitionMetadata("Pixelate In");
			PixelateOut = new TransitionMetadata("Pixelate Out");
			RadialBlur = new TransitionMetadata("Radial Blur");
			RadialWiggle = new TransitionMetadata("Radial Wiggle");
			RandomCircleReveal = new TransitionMetadata("RandomCircle Reveal");
			RotateCrumble = new TransitionMetadata("Rotate Crumble");
			Ripple = new TransitionMetadata("Ripple");
			Saturate = new TransitionMetadata("Saturate");
			Shrink = new TransitionMetadata("Shrink");
			Slide = new TransitionMetadata("Slide");
			SmoothSwirlGrid = new TransitionMetadata("Smooth Swirl Grid");
			SwirlGrid = new TransitionMetadata("Swirl Grid");
			Swirl = new TransitionMetadata("Swirl");
			Water = new TransitionMetadata("Water");
			Wave = new TransitionMetadata("Wave");

			Checkerboard = new TransitionMetadata("Checkerboard");
			DiagonalWipe = new TransitionMetadata("Diagonal Wipe");
			Diamonds = new TransitionMetadata("Diamonds");
			Door = new TransitionMetadata("Door");
			Dots = new TransitionMetadata("Dots");
			DoubleRotateWipe = new TransitionMetadata("Double Rotate Wipe");
			Explosion = new TransitionMetadata("Explosion");
			FadeAndBlur = new TransitionMetadata("Fade and Blur");
			FadeAndGrow = new TransitionMetadata("Fade and Grow");
			Flip = new TransitionMetadata("Flip");
			HorizontalBlinds = new TransitionMetadata("Horizontal Blinds");
			HorizontalWipe = new TransitionMetadata("Horizontal Wipe");
			Melt = new TransitionMetadata("Melt");
			Page = new TransitionMetadata("Page");
			Roll = new TransitionMetadata("Roll");
			Rotate = new TransitionMetadata("Rotate");
			RotateWipe = new TransitionMetadata("Rotate Wipe");
			Star = new TransitionMetadata("Star");
			VerticalBlinds = new TransitionMetadata("Vertical Blinds");
			VerticalWipe = new TransitionMetadata("Vertical Wipe");

			// Only these flags differ from the defaults: None, Fade and Slide are IsForms, only
			// Slide allows clipping and direction, and five entries are Is3D.
			None.IsForms = true;
			None.CanSetDuration = false;
			Fade.IsForms = true;
			Slide.IsForms = true;
			Slide.CanSetClipped = true;
			Slide.CanSetDirection = true;
			Door.Is3D = true;
			Explosion.Is3D = true;
			Flip.Is3D = true;
			Rotate.Is3D = true;
			Page.Is3D = true;

			// A chained assignment gives the first 30 effects PixelShader; None keeps Other from
			// the constructor.
			BandedSwirl.RenderType =
			Blinds.RenderType =
			Blood.RenderType =
			CircleReveal.RenderType =
			CircleStretch.RenderType =
			CircularBlur.RenderType =
			CloudReveal.RenderType =
			Crumble.RenderType =
			Dissolve.RenderType =
			DropFade.RenderType =
			Fade.RenderType =
			LeastBright.RenderType =
			LineReveal.RenderType =
			MostBright.RenderType =
			Pixelate.RenderType =
			PixelateIn.RenderType =
			PixelateOut.RenderType =
			RadialBlur.RenderType =
			RadialWiggle.RenderType =
			RandomCircleReveal.RenderType =
			RotateCrumble.RenderType =
			Ripple.RenderType =
			Saturate.RenderType =
			Shrink.RenderType =
			Slide.RenderType =
			SmoothSwirlGrid.RenderType =
			SwirlGrid.RenderType =
			Swirl.RenderType =
			Water.RenderType =
			Wave.RenderType =
				TransitionRenderType.PixelShader;

			// The remaining 20 effects get Transitionals.
			Checkerboard.RenderType =
			DiagonalWipe.RenderType =
			Diamonds.RenderType =
			Door.RenderType =
			Dots.RenderType =
			DoubleRotateWipe.RenderType =
			Explosion.RenderType =
			FadeAndBlur.RenderType =
			FadeAndGrow.RenderType =
			Flip.RenderType =
			HorizontalBlinds.RenderType =
			HorizontalWipe.RenderType =
			Melt.RenderType =
			Page.RenderType =
			Roll.RenderType =
			Rotate.RenderType =
			RotateWipe.RenderType =
			Star.RenderType =
			VerticalBlinds.RenderType =
			VerticalWipe.RenderType =
				TransitionRenderType.Transitionals;

			// Eleven of the Transitionals effects cannot take a duration, the same as None.
			Checkerboard.CanSetDuration =
			DiagonalWipe.CanSetDuration =
			DoubleRotateWipe.CanSetDuration =
			FadeAndBlur.CanSetDuration =
			FadeAndGrow.CanSetDuration =
			HorizontalBlinds.CanSetDuration =
			HorizontalWipe.CanSetDuration =
			Melt.CanSetDuration =
			Star.CanSetDuration =
			VerticalBlinds.CanSetDuration =
			VerticalWipe.CanSetDuration =
				false;

			// The 50 named effects are sorted by Name with the default string comparer before they
			// are added.
			_all.AddRange((new[]
			{
				BandedSwirl,
				Blinds,
				Blood,
				CircleReveal,
				CircleStretch,
				CircularBlur,
				CloudReveal,
				Crumble,
				Dissolve,
				DropFade,
				Fade,
				LeastBright,
				LineReveal,
				MostBright,
				Pixelate,
				PixelateIn,
				PixelateOut,
				RadialBlur,
				RadialWiggle,
				RandomCircleReveal,
				RotateCrumble,
				Ripple,
				Saturate,
				Shrink,
				Slide,
				SmoothSwirlGrid,
				SwirlGrid,
				Swirl,
				Water,
				Wave,

				Checkerboard,
				DiagonalWipe,
				Diamonds,
				Door,
				Dots,
				DoubleRotateWipe,
				Explosion,
				FadeAndBlur,
				FadeAndGrow,
				Flip,
				HorizontalBlinds,
				HorizontalWipe,
				Melt,
				Page,
				Roll,
				Rotate,
				RotateWipe,
				Star,
				VerticalBlinds,
				VerticalWipe
			}).OrderBy(x => x.Name));

			// None goes ahead of the sorted list, so _all holds 51 entries with None at index 0.
			_all.Insert(0, None);
		}

		/// <summary>
		/// Catalog order used by Forms, Wpf and All.
		/// </summary>
		private static readonly List<TransitionMetadata> _all;

		public static readonly TransitionMetadata None;

		public static readonly TransitionMetadata BandedSwirl;
		public static readonly TransitionMetadata Blinds;
		public static readonly TransitionMetadata Blood;
		public static readonly TransitionMetadata CircleReveal;
		public static readonly TransitionMetadata CircleStretch;
		public static readonly TransitionMetadata CircularBlur;
		public static readonly TransitionMetadata CloudReveal;
		public static readonly TransitionMetadata Crumble;
		public static readonly TransitionMetadata Dissolve;
		public static readonly TransitionMetadata DropFade;
		public static readonly TransitionMetadata Fade;
		public static readonly TransitionMetadata LeastBright;
		public static readonly TransitionMetadata LineReveal;
		public static readonly TransitionMetadata MostBright;
		public static readonly TransitionMetadata Pixelate;
		public static readonly TransitionMetadata PixelateIn;
		public static readonly TransitionMetadata PixelateOut;
		public static readonly TransitionMetadata RadialBlur;
		public static readonly TransitionMetadata RadialWiggle;
		public static readonly TransitionMetadata RandomCircleReveal;
		public static readonly TransitionMetadata RotateCrumble;
		public static readonly TransitionMetadata Ripple;
		public static readonly TransitionMetadata Saturate;
		public static readonly TransitionMetadata Shrink;
		public static readonly TransitionMetadata Slide;
		public static readonly TransitionMetadata SmoothSwirlGrid;
		public static readonly TransitionMetadata SwirlGrid;
		public static readonly TransitionMetadata Swirl;
		public static readonly TransitionMetadata Water;
		public static readonly TransitionMetadata Wave;

		public static readonly TransitionMetadata Checkerboard;
		public static readonly TransitionMetadata DiagonalWipe;
		public static readonly TransitionMetadata Diamonds;
		public static readonly TransitionMetadata Door;
		public static readonly TransitionMetadata Dots;
		public static readonly TransitionMetadata DoubleRotateWipe;
		public static readonly TransitionMetadata Explosion;
		public static readonly TransitionMetadata FadeAndBlur;
		public static readonly TransitionMetadata FadeAndGrow;
		public static readonly TransitionMetadata Flip;
		public static readonly TransitionMetadata HorizontalBlinds;
		public static readonly TransitionMetadata HorizontalWipe;
		public static readonly TransitionMetadata Melt;
		public static readonly TransitionMetadata Page;
		public static readonly TransitionMetadata Roll;
		public static readonly TransitionMetadata Rotate;
		public static readonly TransitionMetadata RotateWipe;
		public static readonly TransitionMetadata Star;
		public static readonly TransitionMetadata VerticalBlinds;
		public static readonly TransitionMetadata VerticalWipe;

		/// <summary>
		/// Each read runs the filter over _all again and keeps catalog order.
		/// </summary>
		private static IEnumerable<TransitionMetadata> Forms { get { return _all.Where(x=>x.IsForms); } }
		private static IEnumerable<TransitionMetadata> Wpf { get { return _all.Where(x=>x.IsWpf); } }
		/// <summary>
		/// IsWpf is set to true in the constructor and never changed, so All yields every entry,
		/// None included.
		/// </summary>
		public static IEnumerable<TransitionMetadata> All { get { return Wpf; } }

		/// <summary>
		/// Defaults: duration can be set and the entry is WPF; every other option is off and
		/// RenderType is Other.
		/// </summary>
		private TransitionMetadata(string name)
		{
			Name = name;
			CanSetClipped = false;
			CanSetDuration = true;
			CanSetDirection = false;
			IsForms = false;
			IsWpf = true;
			Is3D = false;
			RenderType = TransitionRenderType.Other;
		}

		public bool IsForms { get; private set; }

		public bool IsWpf { get; private set; }

		public bool CanSetClipped { get; private set; }

		[ExternalProperty("property_canSetDuration", ExternalPropertyAttribute.TabType.General, false, 100, "", true)]
		public bool CanSetDuration { get; private set; }

		[ExternalProperty("property_canSetDirection", ExternalPropertyAttribute.TabType.General, false, 100, "", true)]
		public bool CanSetDirection { get; private set; }

		public bool Is3D { get; private set; }

		public TransitionRenderType RenderType { get; private set; }

		/// <summary>
		/// Uses Name as display text, such as "Fade and Blur".
		/// </summary>
		public override string ToString() => Name;
	}
}
