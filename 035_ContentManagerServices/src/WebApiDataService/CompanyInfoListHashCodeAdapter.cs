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
			// A null list is hashed as an empty list.
			// The order of companies affects the result.
			return GetIEnumerableHashCode(_compInfoList ?? new List<CompanyInfo>(), GetValuesHashCodeForCompanyInfo);
		}
	}
}
