using ContentManager.DataModel;
using ZalvaTro.Base;
using System.Collections.Generic;

namespace ContentManager.Services.WebApiDataService
{
	public class CompanyInfoListHashCodeAdapter : BaseHashCodeAdapter
	{
		private readonly IEnumerable<CompanyInfo>? _compInfoList;

		public CompanyInfoListHashCodeAdapter(IEnumerable<CompanyInfo>? compInfoList)
		{
			_compInfoList = compInfoList;
		}
		
		public override int GetValuesHashCode()
		{
			// A null list is passed through despite the nullable type, and enumerating it throws.
			// The order of companies affects the result.
			return GetIEnumerableHashCode(_compInfoList!, GetValuesHashCodeForCompanyInfo);
		}
	}
}
