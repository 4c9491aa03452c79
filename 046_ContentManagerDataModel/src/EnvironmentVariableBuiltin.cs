/*
 * Models a field-data builtin that names an environment variable, with equality, hashing and
 * Assign all based on that one name.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class EnvironmentVariableBuiltin : FieldDataBuiltin
	{
		private string _variableName = String.Empty;

		[ExternalProperty("property_variable")]
		public virtual string VariableName
		{
			get { return _variableName; }
			set
			{
				// Null is ignored, so VariableName starts as an empty string and can never become
				// null; new EnvironmentVariableBuiltin(null) keeps the empty name.
				if (value != null)
				{
					_variableName = value;
				}
			}
		}

		public EnvironmentVariableBuiltin()
		{
		}

		public EnvironmentVariableBuiltin(string variableName)
		{
			VariableName = variableName;
		}

		public override bool Equals(object obj)
		{
			EnvironmentVariableBuiltin asEnvVar = obj as EnvironmentVariableBuiltin;
			if (asEnvVar == null)
			{
				return false;
			}

			if (this == obj)
			{
				return true;
			}

			return EqualsHelpers.ObjectEquals(VariableName, asEnvVar.VariableName);
		}

		public override int GetHashCode()
		{
			return EqualsHelpers.ObjectGetHashCode(VariableName);
		}

		public override void Assign(object source)
		{
			if (this != source)
			{
				base.Assign(source);
				var src = (EnvironmentVariableBuiltin)source;
				VariableName = src.VariableName;
			}
		}

		/// <summary>
		/// For example, a VariableName of "PATH" gives "Environment[PATH]".
		/// </summary>
		public override string Description => "Environment[" + VariableName + "]";
	}
}
