/*
 * Static checks that decide which workflow actions the user in dataHelper may take on an item.
 * Every check returns false while workflow is disabled in settings. Being an administrator
 * replaces the permission tests but not the status or item-type tests. Edit rights come from
 * CanEditWorkflowItem, which picks its rule based on the item's type.
 */
using System;

namespace ContentManager.DataModel.Security
{
   public static class WorkflowPermissionsManager
   {

      public static bool CanApproveOrRejectItem(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         bool result = false;
         if (dataHelper.Settings.WorkflowEnabled)
         {
            var user = dataHelper.User;
            // Being an approver is not enough on its own: the user also needs the approve
            // permission. Even an administrator can act only while the item is ApprovalPending.
            result = (dataHelper.IsAdministrator
                               || (WorkflowUtils.IsApprover(wfItem, user)
                               && PermissionsManager.CanApproveWorkflowEnabled(user, dataHelper)))
                               && wfItem.WorkflowStatus == ApprovalStatus.ApprovalPending;
         }

         return result;
      }

      public static bool CanRequestApproval(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         bool result = false;
         if(dataHelper.Settings.WorkflowEnabled)
         {
            bool hasSingleItemPermission = dataHelper.IsAdministrator || CanEditWorkflowItem(wfItem, dataHelper);

            // Categories are never sent for approval. For any other item the user needs edit
            // rights, and the item's status must count as editable.
            result = !(wfItem is ContentCategory) &&
                     hasSingleItemPermission &&
                     WorkflowUtils.HasEditableWorkflowStatus(wfItem);
         }

         return result;
      }

      public static bool CanCancelApprovalRequest(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         bool result = false;
         if (dataHelper.Settings.WorkflowEnabled)
         {
            var user = dataHelper.User;
            // Only the requestor or an administrator can withdraw a request, and only while it is
            // still pending.
            result = (dataHelper.IsAdministrator || WorkflowUtils.IsRequestor(wfItem, user))
               && wfItem.WorkflowStatus == ApprovalStatus.ApprovalPending;
         }

         return result;
      }

      public static bool CanRevertToApproved(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         // Uses the same edit and status tests as requesting approval, but leaves out items
         // flagged IsOriginalItem.
         var result = dataHelper.Settings.WorkflowEnabled &&
                      (dataHelper.IsAdministrator || CanEditWorkflowItem(wfItem, dataHelper)) &&
                      !wfItem.IsOriginalItem &&
                      WorkflowUtils.HasEditableWorkflowStatus(wfItem);
         return result;
      }


      public static bool CanViewWorkflowHistory(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         return dataHelper.Settings.WorkflowEnabled && !(wfItem is ContentCategory);
      }

      public static bool CanSelfApprove(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         return dataHelper.Settings.WorkflowEnabled
                && !(wfItem is ContentCategory)
                && WorkflowUtils.HasEditableWorkflowStatus(wfItem)
                && (dataHelper.IsAdministrator || PermissionsManager.CanSelfApprove(dataHelper.User, dataHelper));
      }

      public static bool CanViewProperties(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         // Note the negation: properties are offered only while the status is not editable, to
         // anyone who could edit, approve or self-approve.
         var result = dataHelper.Settings.WorkflowEnabled
            && (dataHelper.IsAdministrator || CanEditWorkflowItem(wfItem, dataHelper)
                || PermissionsManager.CanApprove(dataHelper.User, dataHelper)
                || PermissionsManager.CanSelfApprove(dataHelper.User, dataHelper))
            && !WorkflowUtils.HasEditableWorkflowStatus(wfItem);
         return result;
      }

      public static bool CanSelfApprove(IDataLookupHelper dataHelper)
      {
         // A variant that ignores the item: it checks only the setting and the user's self-approve
         // right, with no type or status test.
         return dataHelper.Settings.WorkflowEnabled
                && (dataHelper.IsAdministrator || PermissionsManager.CanSelfApprove(dataHelper.User, dataHelper));
      }

      private static bool CanEditWorkflowItem(IWorkflowItem wfItem, IDataLookupHelper dataHelper)
      {
         if (dataHelper == null)
         {
            throw new ArgumentNullException(nameof(dataHelper));
         }

         bool result = false;

         // ChannelSignAppConfiguration is tested before SignAppConfiguration because it derives
         // from it. Reversing the order would send channel configurations to the branch that uses
         // the parent.
         if (wfItem is Content c)
         {
            // Sign app containers work just like content
            result = PermissionsManager.CanEditLevelProperties(dataHelper.User, c, dataHelper);
         }
         else if (wfItem is DataModel.Apps.ChannelSignAppConfiguration ciac)
         {
            // A channel configuration is judged by the scheduled app named in ScheduledSignAppId.
            // If the lookup finds nothing or an item of another type, the result stays false.
            if (dataHelper.FindScheduledItem(ciac.ScheduledSignAppId) is DataModel.Apps.ScheduledSignApp ssa)
            {
               result = PermissionsManager.CanScheduleApp(dataHelper.User, ssa.App!, ssa.Parent!, dataHelper);
            }
         }
         else if (wfItem is Apps.SignAppConfiguration)
         {
            // A plain configuration takes its rights from its parent: edit rights for a SignApp,
            // schedule rights for a ScheduledSignApp. Any other item type or parent gives false.
            if (wfItem.Parent is Apps.SignApp app)
            {
               result = PermissionsManager.CanEditLevelProperties(dataHelper.User, app, dataHelper);
            }
            else if (wfItem.Parent is Apps.ScheduledSignApp ssa)
            {
               result = PermissionsManager.CanScheduleApp(dataHelper.User, ssa.App!, ssa.Parent!, dataHelper);
            }
         }

         return result;
      }
   }
}
