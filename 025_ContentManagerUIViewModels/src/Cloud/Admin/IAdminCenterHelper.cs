/*
 * Asynchronous admin operations against a company: create or update groups and users from their
 * edit view models, delete an item or resend activation by link, and check the author quota for an
 * amount. Every call takes a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.Cloud.Admin
{
	public interface IAdminCenterHelper
	{
		Guid CompanyId { get; }

		Task<bool> CheckAuthorQuota(int amount, CancellationToken cancelToken);

		Task DeleteItem(string link, CancellationToken cancelToken);

		Task<GroupViewModel> PostGroup(EditGroupViewModel gvm, CancellationToken cancelToken);

		Task<UserViewModel> PostUser(EditUserViewModel uvm, CancellationToken cancelToken);

		Task<GroupViewModel> PutGroup(EditGroupViewModel gvm, CancellationToken cancelToken);

		Task<UserViewModel> PutUser(EditUserViewModel uvm, CancellationToken cancelToken);

		Task UserResendActivationLink(string link, CancellationToken cancelToken);
	}
}
