/*
 * Copies content and sign apps into a target data provider and adjusts workflow approval status on
 * the copies and on scheduled app configurations. Initialize must run first: it stores whether a
 * database settings conflict exists and whether the target uses workflow, and, when workflow is
 * on, gathers the ids of all scheduled content in the source company. The add methods clone each
 * item and rewrite the clone's status only when there is a settings conflict. The company-wide
 * pass walks playlists, machines and channels, marking each scheduled app configuration approved
 * or revised.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

namespace ContentManager.Services {
	public class SaveToWorkflowHelper {

		public void Initialize(Company sourceCompany, bool targetWorkflowEnabled, bool hasDbSettingsConflict) {
			_hasDbSettingsConflict = hasDbSettingsConflict;
			_targetWorkflowEnabled = targetWorkflowEnabled;
            if(targetWorkflowEnabled && sourceCompany != null) {
                // UnionWith adds to the set and nothing clears it, so ids from earlier Initialize
                // calls stay in it.
                _contentIdsThatAreScheduled.UnionWith(sourceCompany.ContentIdsForAllScheduledContent());
            }
		}

		/// <param name="targetDataProvider"></param>
		/// <param name="content"></param>
		/// <returns>True if the item was added (a TrueDbResult was returned)</returns>
		public bool AddContentToTargetProvider(IDataProviderHelper targetDataProvider, Content content) {
            // The clone is what gets changed and added, so the caller's content keeps its own
            // workflow status.
            var contentToAdd = (Content)content.Clone();
			if (_hasDbSettingsConflict) {
                // Categories are never approved here: a scheduled category still goes to the else
                // branch and becomes new.
                if (_targetWorkflowEnabled && !(content is ContentCategory) && _contentIdsThatAreScheduled.Contains(contentToAdd.UniqueId)) {
                    WorkflowUtils.SetAsApprovedIndependentItem(contentToAdd);
                }
                else {
                    WorkflowUtils.SetAsNewIndependentItem(contentToAdd);
                }
			}
            // A non-null result from AddContent counts as success.
            return targetDataProvider.AddContent(contentToAdd) != null;
		}

        /// <param name="targetDataProvider"></param>
        /// <param name="app"></param>
        /// <returns>True if the item was added (a TrueDbResult was returned)</returns>
        public bool AddAppToTargetProvider(IDataProviderHelper targetDataProvider, SignApp app) {
            var appToAdd = (SignApp)app.Clone();
            if (_hasDbSettingsConflict) {
                // When workflow was off or no source company was given, the set is empty, so this
                // is false.
                var isItemScheduled = _contentIdsThatAreScheduled.Contains(app.UniqueId);
                SetAppConfigWorkflowStatus(appToAdd.Configuration, isScheduledItem: isItemScheduled);
            }
            return targetDataProvider.AddApp(appToAdd) != null;
        }

        public void SetWorkflowStatusOnScheduledAppConfigurations(Company targetCompany) {
            // Without a settings conflict the target company's statuses are left as they are.
            if(_hasDbSettingsConflict) {
                foreach (var playlist in targetCompany.DescendantPlaylists) {
                    SetWorkflowStatusOnScheduledSignApps(playlist);
                }
                foreach (var machine in targetCompany.DescendantMachines) {
                    foreach (var appConfig in machine.ScheduledAppConfigurations.Values) {
                        SetScheduledAppConfigWorkflowStatus(appConfig);
                    }
                    SetWorkflowStatusOnScheduledSignApps(machine.Playlist);
                }
                foreach (var channel in targetCompany.DescendantChannels) {
                    foreach (var appConfig in channel.ScheduledAppConfigurations.Values) {
                        SetScheduledAppConfigWorkflowStatus(appConfig);
                    }
                    SetWorkflowStatusOnScheduledSignApps(channel.Playlist);
                }
            }
        }

        public static void SetWorkflowStatusOnScheduledAppConfigurations(Channel channel, bool targetWorkflowIsEnabled) {
            var instance = new SaveToWorkflowHelper();
            // With a null company the scheduled-id set stays empty; the false conflict flag has no
            // effect, because the private setters below do not check it.
            instance.Initialize(null, targetWorkflowIsEnabled, false);

            foreach (var appConfig in channel.ScheduledAppConfigurations.Values) {
                instance.SetScheduledAppConfigWorkflowStatus(appConfig);
            }
            instance.SetWorkflowStatusOnScheduledSignApps(channel.Playlist);

        }

        private static void ClearWorkingCopy(SignAppConfiguration appConfig) {
            if (appConfig.HasWorkingCopy) {
                // The working parameters replace the live ones before the working copy is deleted,
                // so pending edits are kept.
                appConfig.Parameters = appConfig.WorkingParameters;
                appConfig.DeleteWorkingCopy();
            }
        }

        /// <summary>
        /// Workflow on with a working copy gives revised; workflow on, status New and scheduled
        /// gives approved; workflow on otherwise leaves the status unchanged; workflow off merges
        /// the working copy and marks it new.
        /// </summary>
        private void SetAppConfigWorkflowStatus(SignAppConfiguration appConfig, bool isScheduledItem) {
            if (_targetWorkflowEnabled) {
                if (appConfig.HasWorkingCopy) {
                    WorkflowUtils.SetAsRevisedIndependentItem(appConfig);
                    return;
                }
                if (appConfig.WorkflowStatus == ApprovalStatus.New && isScheduledItem) {
                    WorkflowUtils.SetAsApprovedIndependentItem(appConfig);
                    return;
                }
            }
            else {
                ClearWorkingCopy(appConfig);
                WorkflowUtils.SetAsNewIndependentItem(appConfig);
            }
        }

        /// <summary>
        /// Scheduled configurations become approved unless workflow is on and a working copy
        /// exists, which makes them revised.
        /// </summary>
        private void SetScheduledAppConfigWorkflowStatus(SignAppConfiguration appConfig) {
            if (_targetWorkflowEnabled && appConfig.HasWorkingCopy) {
                WorkflowUtils.SetAsRevisedIndependentItem(appConfig);
            }
            else {
                WorkflowUtils.SetAsApprovedIndependentItem(appConfig);
            }
        }

        private void SetWorkflowStatusOnScheduledSignApps(Playlist playlist) {
            playlist.IterateScheduledContent(ck);
        }

        /// <summary>
        /// Callback for IterateScheduledContent; keepGoing is always true, so every scheduled item
        /// is visited, and items that are not sign apps are skipped.
        /// </summary>
        private void ck(ScheduledContent scheduledContent, out bool keepGoing) {
            if (scheduledContent is ScheduledSignApp scheduledSignApp) {
                SetScheduledAppConfigWorkflowStatus(scheduledSignApp.Configuration);
            }
            keepGoing = true;
        }

		private readonly ISet<Guid> _contentIdsThatAreScheduled = new HashSet<Guid>();

		private bool _hasDbSettingsConflict;
		private bool _targetWorkflowEnabled;
	}
}
