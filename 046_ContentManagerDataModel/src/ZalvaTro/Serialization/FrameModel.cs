/*
 * Gives a read-only JSON view of an EventListLabelFrame: a frame type label taken from its class
 * name, plus the HTML background and border colours.
 */
using System;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	[Serializable]
	public class FrameModel
	{
		ContentManager.DataModel.EventListLabelFrame _frame;

		public FrameModel(ContentManager.DataModel.EventListLabelFrame frame)
		{
			_frame = frame ?? throw new ArgumentNullException(nameof(frame));
		}

		[JsonPropertyName("type")]
		public string Type
		{
			get
			{
				// Takes the class name up to the LabelFrame suffix, so a class XLabelFrame gives
				// "X". If the name lacks LabelFrame, IndexOf returns -1 and Substring throws
				// ArgumentOutOfRangeException.
				string name = _frame.GetType().Name;
				return name.Substring(0, name.IndexOf("LabelFrame"));
			}
		}

		[JsonPropertyName("backgroundColor")]
		public string BackgroundColor
		{
			get { return _frame.BackColorHtml; }
		}

		[JsonPropertyName("borderColor")]
		public string BorderColor
		{
			get { return _frame.BorderColorHtml; }
		}
	}
}
