using System;
using ZalvaTro.Base;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents a machine variable databinding element for DynamicUrl.
	/// </summary>
	[Serializable]
	public class MachineVariableBuiltin : FieldDataBuiltin
    {
		#region Implementation
		#region Variables
		
		private string _variableName = String.Empty;

		#endregion

		#region Constructors
        /// <summary>
        /// Initializes a new instance of the MachineVariableBuiltin class.
		/// </summary>
		public MachineVariableBuiltin()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the MachineVariableBuiltin class using the supplied variable name.
		/// </summary>
		public MachineVariableBuiltin(string variableName) : this(variableName, false)
        {
		}

		/// <summary>
		/// Initializes a new instance of the MachineVariableBuiltin class using the supplied variable name and property status.
		/// </summary>
		public MachineVariableBuiltin(string variableName, bool isProperty)
		{
			// A null name is dropped by the setter and the empty default is kept.
			VariableName = variableName;
			IsProperty = isProperty;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The name of the system variable to use.
		/// </summary>
		[ExternalProperty("property_variable")]
		public virtual string VariableName
		{
			get { return _variableName; }
			set
			{
				// Null is ignored, so VariableName is never null.
				if (value != null)
                _variableName = value;
			}
		}

		/// <summary>
		/// Not written to XML, so IsProperty comes back false after a round trip.
		/// </summary>
		[XmlIgnore]
		public virtual bool IsProperty { get; set; }

		#endregion
		#endregion

		#region ILevel Members
		public override bool Equals(object obj)
		{
			var other = obj as MachineVariableBuiltin;
			if (other is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// IsProperty is part of equality even though it is not serialized.
			return EqualsHelpers.ObjectEquals(VariableName, other.VariableName)
					&& IsProperty == other.IsProperty;
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode( VariableName, IsProperty );
		}

		public override void Assign(Object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var otherObj = (MachineVariableBuiltin)source;
				VariableName = otherObj.VariableName;
				IsProperty = otherObj.IsProperty;
			}
		}
		#endregion

		public override string Description
		{
			// For example, "Temp" is described as "Machine[Temp]".
			get { return "Machine[" + VariableName + "]"; }
		}
	}
}
