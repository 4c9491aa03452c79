/*
 * Gives tree nodes a settable sequence of string key-value variables.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface IVariableOwner
	{
		IEnumerable<KeyValuePair<string, string>> Variables { get; set; }
	}
}
