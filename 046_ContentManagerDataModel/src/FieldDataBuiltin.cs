namespace ContentManager.DataModel
{
	using System;
	using ZalvaTro.Base;

	/// <summary>
	/// Represents the abstract concept of a special event list columns that behaves specially when event list is used in a a media layout.
	/// </summary>
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(DateBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(MachineVariableBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(RowNumberBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(EnvironmentVariableBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(ChannelResourceBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(PageNumberBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(TotalPagesBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(TotalRowsBuiltin))]
	[System.Xml.Serialization.XmlInclude(typeof(UrlBuiltin))]
	public abstract class FieldDataBuiltin : BaseLevel
	{
		#region Properties (2) 

		/// <summary>
		/// A string representation of the built-in type.
		/// </summary>
		public abstract string Description { get; }

		/// <summary>
		/// Gets/sets a value indicating whether the user can change the Name.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override bool NameSpecified { get { return false; } }

		#endregion Properties
	}
}
