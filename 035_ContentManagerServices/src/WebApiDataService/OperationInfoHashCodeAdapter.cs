/*
 * Hashes an OperationStatusInfo by combining its current phase and total phase count with a hash
 * of its status text, in that order.
 */
using ZalvaTro.Base;

namespace ContentManager.Services.WebApiDataService
{
	public class OperationInfoHashCodeAdapter : BaseHashCodeAdapter
	{
		private readonly OperationStatusInfo _opInfo;

		public OperationInfoHashCodeAdapter(OperationStatusInfo opInfo)
		{
			_opInfo = opInfo;
		}

		public override int GetValuesHashCode()
		{
			var stringHashCode = HashHelper.GetDeterministicHashCode(_opInfo.Status);
			return HashHelper.GetHashCode(_opInfo.CurrentPhase, _opInfo.TotalPhases, stringHashCode);
		}
	}
}
