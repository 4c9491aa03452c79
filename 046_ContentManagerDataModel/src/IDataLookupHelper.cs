/*
 * Lookup contract over a company's data. It adds name lookups, collection queries, reference
 * searches, workflow searches and user and group setup to the Guid lookups of IEntityLookupHelper.
 * The members only declare results; each implementer decides how they are filled. Users and groups
 * are set either from given sequences or for the logged-in user.
 */
using System;
using System.Collections.Generic;
using Target = ContentManager.DataModel.Security.Subject;
using ContentManager.DataModel.Security;
using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel {
	public interface IDataLookupHelper : IEntityLookupHelper {
		IEnumerable<AccessControlList> AccessControlLists { get; }
		Company Company { get; }
		IEnumerable<Group> Groups { get; }
		bool IsAdministrator { get; }
		bool IsImpersonating { get; }
		bool IsSecured { get; }
		User User { get; set; }
		IEnumerable<User> Users { get; }

		ExternallyReferencedLevel Find(Guid id);
		AccessControlList FindAclForLevel(ExternallyReferencedLevel level);
		Channel FindChannel(Guid id);
		Channel FindChannelByName(string name);
		Company FindCompany(Guid id);
		Content FindContentByName(string name);

		IList<WebSign> FindAllWebSigns();

		/// <summary>
		/// The single-content form returns one list of levels. The next overload batches many
		/// contents and keys the lists by Guid.
		/// </summary>
		IList<ILevel> FindContentReferences(Content content);
		IDictionary<Guid, IList<ILevel>> FindContentReferences(IEnumerable<Content> contents);
		IList<Guid> FindContents();
		IList<ContentCategory> FindContentCategoryItems();
		IList<Guid> FindContentCategories();
		IList<Content> FindContentItems();

		IList<Group> FindGroupsForUser(User user);

		Location FindLocation(Guid id);
		Machine FindMachine(Guid id);
		Machine FindMachineByName(string name);
		ResourceDataSource FindResourceSet(Guid id);
		Playlist FindPlaylist(Guid id);
		ScheduledContent FindScheduledItem(Guid id);
		ICollection<ScheduledContent> FindScheduledOccurrences(Content item);
		IList<Guid> FindSubContents();
		Target FindSubject(Guid id);
		Subscription FindSubscription(Guid id);
		ICollection<Subscription> FindSubscriptions(Channel channel);
		FormatTemplate FindTemplateByName(string name);
		IList<FormatTemplate> FindTemplateItems();
		IList<FormatTemplateCategory> FindTemplateCategories();
		SignApp FindAppByName(string name);
		IList<SignApp> FindAppItems();
		IList<SignAppCategory> FindAppCategories();
		IList<Guid> FindApps();
		IList<Guid> FindTopCategories();
		DatabaseSettings Settings { get; }
		StorageVersionInfo StorageVersion { get; }

		IEnumerable<IWorkflowItem> FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria searchCriteria);

		/// <summary>
		/// Keys are variable names, each paired with a set of string values.
		/// </summary>
		IEnumerable<Channel> FindChannelsAndMachinesForVariableValues(IDictionary<string, ISet<string>> variableValues);

		/// <summary>
		/// Takes the contents together with a Predicate over Content and yields ContentTreeItem
		/// values.
		/// </summary>
		IEnumerable<ContentTreeItem> FindApprovedFilteredContentItems(IEnumerable<Content> contentItems, Predicate<Content> predicate);

		IEnumerable<FormatTemplateCategory> TemplateCategories {
			get;
		}

		IEnumerable<SignAppCategory> AppCategories {
			get;
		}

		void SetExternalUsersAndGroups(IEnumerable<User> users, IEnumerable<Group> groups);

		void SetUsersAndGroupsForLoggedInUser();
	}
}
