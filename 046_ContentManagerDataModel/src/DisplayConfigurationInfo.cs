/*
 * Pairs a display configuration name with its URL and provides value equality, hashing and copying
 * so that instances can serve as dictionary keys.
 */
using System;
using System.Collections.Generic;
using static Logging;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class DisplayConfigurationInfo : ICloneable
	{
		public virtual string DisplayConfigurationName { get; set; }
		public virtual DynamicUrl DisplayConfigurationUrl { get; set; }




		//	Need this class's instances used as Dictionary keys.

		public override bool Equals(object obj)
		{
			var rhs = obj as DisplayConfigurationInfo;
			if (rhs is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return EqualsHelpers.ObjectEquals(DisplayConfigurationUrl, rhs.DisplayConfigurationUrl)
				&& DisplayConfigurationName == rhs.DisplayConfigurationName;
		}

		public override int GetHashCode()
		{
			// Hashes the same two fields that Equals compares; changing either property while an
			// instance is a dictionary key strands the entry.
			return HashHelper.GetHashCode(DisplayConfigurationUrl, DisplayConfigurationName);
		}

		public object Clone()
		{
			// Calls DisplayConfigurationUrl.Clone directly, so cloning requires a non-null URL.
			return new DisplayConfigurationInfo
			{
				DisplayConfigurationName = DisplayConfigurationName,
				DisplayConfigurationUrl = (DynamicUrl)DisplayConfigurationUrl.Clone(),
			};
		}
	}
}
