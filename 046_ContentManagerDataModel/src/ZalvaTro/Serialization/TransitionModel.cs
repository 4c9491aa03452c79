/*
 * Maps a TransitionData to and from JSON through its getter and setter methods. The parameterless
 * constructor gives the serializer a fresh instance to fill.
 */
using System;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	[Serializable]
	public class TransitionModel
	{
		public TransitionModel()
		{
			Transition = new ContentManager.DataModel.TransitionData();
		}

		public TransitionModel(ContentManager.DataModel.TransitionData transition)
		{
			Transition = transition ?? throw new ArgumentNullException(nameof(transition));
		}

		[JsonPropertyName("name")]
		public string Name
		{
			get { return Transition.Name; }
			set { Transition.Name = value; }
		}

		[JsonPropertyName("direction")]
		public string Direction
		{
			// Reads the direction with Right passed in and writes its enum name.
			get { return Transition.Direction(ContentManager.DataModel.TransitionDirection.Right).ToString(); }
			set
			{
				// Enum.Parse is case-sensitive here, so an unknown name throws ArgumentException
				// and null throws ArgumentNullException.
				Transition
					.SetDirection((ContentManager.DataModel.TransitionDirection)
					Enum.Parse(typeof(ContentManager.DataModel.TransitionDirection),
					value));
			}
		}

		[JsonPropertyName("duration")]
		public double Duration
		{
			// Duration travels as seconds, e.g. 1.5 becomes a 1500 ms TimeSpan, and a 2 s duration
			// writes 2.
			get { return Transition.Duration.TotalSeconds; }
			set { Transition.SetDuration(TimeSpan.FromSeconds(value)); }
		}

		/// <summary>
		/// Accepts isClipped as a JSON boolean or the strings "true" and "false".
		/// </summary>
		[JsonPropertyName("isClipped")]
		[JsonConverter(typeof(BooleanStringJsonConverter))]
		public bool IsClipped
		{
			get { return Transition.IsClipped(); }
			set { Transition.SetIsClipped(value); }
		}

		[JsonPropertyName("accelerationRatio")]
		public double AccelerationRatio
		{
			get { return Transition.AccelerationRatio(); }
			set { Transition.SetAccelerationRatio(value); }
		}

		[JsonPropertyName("DecelerationRatio")]
		public double DecelerationRatio
		{
			get { return Transition.DecelerationRatio(); }
			set { Transition.SetDecelerationRatio(value); }
		}

		public ContentManager.DataModel.TransitionData Transition { get; private set; }
	}
}
