/*
 * Event data for a live-data invalidation, pairing the reason with any variable-change arguments
 * that triggered it; both values are fixed at construction.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using static Logging;

namespace Signage.LiveData
{
	#region DataInvalidationEventArgs

	public class DataInvalidationEventArgs : EventArgs
	{
		public DataInvalidationEventArgs (DataInvalidationReason reason, VariableSetEventArgs variableChangeEventArgs)
		{
			InvalidationReason = reason;
			VariableChangeEventArgs = variableChangeEventArgs;
		}

		public DataInvalidationReason	InvalidationReason		{ get; }
		public VariableSetEventArgs		VariableChangeEventArgs	{ get; }
	}

	#endregion
}
