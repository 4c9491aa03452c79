/*
 * A plugin for the network tree is first given a synchronizing object and a logger. For each kind
 * of node, from company down to scheduled content, it offers context menu commands. When the user
 * picks one of those commands, the same CommandInfo comes back to the matching Execute method, so
 * the plugin can read the UserData it stored there. The host can also ask whether the plugin may
 * be shut down and whether it has a configuration UI.
 */
using System.Collections.Generic;
using System.ComponentModel;

using ZalvaTro.ManagerContracts.Contents;
using ZalvaTro.Base;

namespace ZalvaTro.ManagerContracts.Plugins
{
	public interface INetworkTreePlugin
	{
		/// <summary>
		/// The ISynchronizeInvoke object lets the plugin marshal calls onto the thread that owns
		/// the host's UI objects.
		/// </summary>
		void Initialize(ISynchronizeInvoke synchronizingObject, ILog logger);

		string Caption { get; }

		/// <summary>
		/// Each returned CommandInfo needs a caption that is not blank. Two commands are equal when
		/// both their Caption and their UserData are equal.
		/// </summary>
		IEnumerable<CommandInfo> QueryScheduledContentCommands(IScheduledContent scheduledContent);

		void ExecuteScheduledContentCommand(IScheduledContent scheduledContent, CommandInfo command);

		IEnumerable<CommandInfo> QueryScheduledCategoryCommands(IScheduledCategory scheduledCategory);

		void ExecuteScheduledCategoryCommand(IScheduledCategory scheduledCategory, CommandInfo command);

		IEnumerable<CommandInfo> QueryScheduledRegionCommands(IScheduledRegion scheduledRegion);

		void ExecuteScheduledRegionCommand(IScheduledRegion scheduledRegion, CommandInfo command);

		IEnumerable<CommandInfo> QueryScheduledTemplateCommands(IScheduledTemplate scheduledTemplate);

		void ExecuteScheduledTemplateCommand(IScheduledTemplate scheduledTemplate, CommandInfo command);

		IEnumerable<CommandInfo> QueryScheduledPlayerCommands(IScheduledPlayer scheduledPlayer);

		void ExecuteScheduledPlayerCommand(IScheduledPlayer scheduledPlayer, CommandInfo command);

		IEnumerable<CommandInfo> QueryLocationCommands(ILocation location);

		void ExecuteLocationCommand(ILocation location, CommandInfo command);

		IEnumerable<CommandInfo> QueryCompanyCommands(ICompany company);

		void ExecuteCompanyCommand(ICompany company, CommandInfo command);

		bool CanShutDown { get; }

		void ShutDown();

		bool HasConfigurationUI { get; }

		void ShowConfigurationUI();
	}
}
