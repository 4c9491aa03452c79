using System;

namespace ContentManager.DataModel {
	/// <summary>
	/// Classifies an item based on company
	/// </summary>
	public interface ICompanyItem {
		Guid? CompanyId { get; set; }
		bool IsCompanyItem { get; set; }
	}
}
