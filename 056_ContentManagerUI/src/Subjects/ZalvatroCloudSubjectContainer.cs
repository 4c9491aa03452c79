/*
 * Loads users and groups from the cloud Admin Center into the data helper and keeps a subject
 * container built from the Admin Center lists, passing itself along as the access token source.
 * The refresh runs only for a non-empty cloud company id. Administrators and impersonating
 * sessions fetch the full lists, while other users get only their own users and groups from the
 * data helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using ContentManager.DataModel;

using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.CmCpWebShared.ZalvatroCloud;

using static Logging;

namespace ContentManager.UI.Subjects;

public class ZalvatroCloudSubjectContainer : IAccessTokenContainer
{
    public ZalvatroCloudSubjectContainer(IMainFormDialogDispatcher dialogDispatcher)
    {
        DialogDispatcher = dialogDispatcher;
    }

    public async Task RefreshZalvatroCloudUserDataAsync(ContentManager.Services.IDataProviderHelper dataHelper)
    {
        var settingsFactory = new Settings.CmSettingsFactory();
        var authSettings = settingsFactory.CreateCloudAuthSettings();
        AdministrationClientHelper adminClientHelper =
            new(authSettings.ZalvatroCloudUrl, acClient: null);

        // Cleared first, so a failed or skipped refresh leaves no container from an earlier run.
        AdminCenterDataContainer = null;
        if (dataHelper?.Settings?.ZalvatroCloudCompanyId is Guid cloudCompanyId &&
            cloudCompanyId != Guid.Empty)
        {
            if (dataHelper.IsAdministrator || dataHelper.IsImpersonating)
            {
                try
                {
                    // Passing this lets the client read AccessToken from the shared OIDC context.
                    RefreshUserDataResult refreshUserDataResult =
                        await adminClientHelper.RefreshZalvatroCloudUserDataAsync(
                            cloudCompanyId, dataHelper, this, CancellationToken.None);

                    dataHelper.SetExternalUsersAndGroups(refreshUserDataResult.Users, refreshUserDataResult.Groups);

                    ViewModels.Cloud.Admin.SubjectContainer container =
                        UserGroupUtils.CreateSubjectContainer(dataHelper.Settings, this);
                    container.SetUsersAndGroups(refreshUserDataResult.AcUsers, refreshUserDataResult.AcGroups);
                    AdminCenterDataContainer = container;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and shown as an error message, and
                    // AdminCenterDataContainer stays null.
                    Logger.Error("Unexpected error retrieving users and groups from Admin Center.", ex);
                    var errorMessage = "Unable to retrieve users and groups from ZALVATRO Cloud.";
                    errorMessage += " See log file for details.";

                    DialogDispatcher.ShowErrorMessage(errorMessage, "ZALVATRO Cloud");
                }
            }
            else
            {
                dataHelper.SetUsersAndGroupsForLoggedInUser();
            }
        }
    }

    public void Clear()
    {
        AdminCenterDataContainer = null;
    }

    public ViewModels.Cloud.Admin.SubjectContainer AdminCenterDataContainer { get; private set; }

    /// <summary>
    /// Null when no OIDC context instance exists.
    /// </summary>
    public string AccessToken => DataModel.Security.OidcContext.Instance?.AccessToken;

    private IMainFormDialogDispatcher DialogDispatcher { get; }
}
