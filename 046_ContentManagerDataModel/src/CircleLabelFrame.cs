/*
 * Label frame whose equality defers to the base frame comparison and accepts only CircleLabelFrame
 * instances.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>Label frame that is meant to display a <c>CircleLabelContent</c>
	/// </summary>
	[ExternalProperty(110)]
	public class CircleLabelFrame : EventListLabelFrame
	{
		public override Boolean Equals(Object obj)
		{
			CircleLabelFrame frame = obj as CircleLabelFrame;
			if (frame == null)
			{
				return false;
			}

			return base.Equals(frame);
		}

		public override int GetHashCode()
		{
			// Folds the runtime type's hash into the base hash.
			return ZalvaTro.Base.HashHelper.GetHashCode(base.GetHashCode(), GetType().GetHashCode());
		}

	}
}
