using System;
using System.Collections.Generic;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	/// <summary>
	/// The definition of a data set derived from the join of two or more other data sets.
	/// </summary>
	[Serializable]
	public class JoinedDataSet : BaseLevel
	{
		#region Implementation

		#region Variables

		private Join _join;
		private DynamicUrl _dynamicUrl;
		/// <summary>
		/// Starts as an XML data format, so DataFormat is not null until it is explicitly replaced.
		/// </summary>
		protected DataFormat _dataFormat = new XmlDataFormat();

		#endregion

		#region Properties

		/// <summary>
		/// The joins to seek when generating the joined data set.
		/// </summary>
		[ExternalProperty("property_join")]
		public virtual Join Join
		{
			get { return _join; }
			// Changes pass through ProcessChange under the "Join" name so that Changed is raised.
			set { ProcessChange(ref _join, value, "Join", Changed); }
		}

		public override bool NameSpecified
		{
			// Always false, so the name is never treated as specified for this type.
			get { return false; }
		}
		#endregion

		/// <summary>
		/// The DynamicUrl this object uses to perform lookups against a database source.
		/// </summary>
		[ExternalProperty("property_location", ExternalPropertyAttribute.TabType.General, true, 1, "", false, false, false)]
		public virtual DynamicUrl DynamicUrl
		{
			get { return _dynamicUrl; }
			set { ProcessChange(ref _dynamicUrl, value, "URL", Changed); }
		}

		/// <summary>
        /// The object having data to be rendered by this renderable object.
		/// Examples may include an XML DataSet, a delimited data set, an object reference, or a Dynamic URL to a web data set.
		/// </summary>
		[ExternalProperty("property_dataFormat")]
		public virtual DataFormat DataFormat
		{
			get { return _dataFormat; }
			set { ProcessChange(ref _dataFormat, value, "DataFormat", Changed); }
		}
		#endregion

		/// <summary>
		/// Returns a string description of this object's configured Database Join object.
		/// </summary>
		/// <returns>Description of this object's configured Join.</returns>
		public override string ToString()
		{
			var dyna = DynamicUrl;
			var join = Join;
			// A missing URL or join adds nothing; for example, only a join gives " [Inner join:
			// ...]".
			return String.Empty
				+ (dyna is not null ? dyna.Path: null)
				+ " [" + (join is not null ? join.ToString(): null) + "]";

		}

		/// <summary>
		/// A list of the fundamental persistable items that compose the current object.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var components = new List<ILevel>(base.DependentPersistentItems);
				// Only non-null parts are persisted along with this data set.
				if (Join != null) components.Add(Join);
				if (DynamicUrl != null) components.Add(DynamicUrl);
				if (DataFormat != null) components.Add(DataFormat);
				return components;
			}
		}

		#region ILevel Members
		public override void Assign(Object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var otherObj = (JoinedDataSet)source;
				// When cloning, each child is copied so the copy does not share them with the
				// source.
				Join = (Cloning ? Clone(otherObj.Join) : otherObj.Join);
				DynamicUrl = (Cloning ? Clone(otherObj.DynamicUrl) : otherObj.DynamicUrl);
				DataFormat = (Cloning ? Clone(otherObj.DataFormat) : otherObj.DataFormat);
			}
		}

		public override bool Equals(object obj)
		{
			var other = obj as JoinedDataSet;
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Null-safe comparison of the three parts. Base-class state is not compared.
			return EqualsHelpers.ObjectEquals(Join, other.Join)
					&& EqualsHelpers.ObjectEquals(DynamicUrl, other.DynamicUrl)
					&& EqualsHelpers.ObjectEquals(DataFormat, other.DataFormat);
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(Join, DynamicUrl, DataFormat);
		}
		#endregion
	}
}
