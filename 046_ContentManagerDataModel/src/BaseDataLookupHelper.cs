/*
 * Resolves data-model entities (contents, templates, apps, channels, machines, users, groups, ACLs
 * and others) from a WorkingDataSet, with an IdentityMap cache in front of the working data. Most
 * id-based finders share one pattern: an empty Guid yields null, a cached entry is returned at
 * once, and otherwise the working data is asked and any non-null hit is stored in the map. The
 * general Find(Guid) chains the typed finders in a fixed order, then falls back to matching by
 * name. Higher-level queries build on these finders: reference searches, workflow item searches,
 * variable-based channel filtering and approved content trees. Replacing users and groups clears
 * cached subjects so that later lookups read the new sets.
 */
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Derived classes can swap the whole data set through the protected WorkingData setter and
    /// fill the cache with LoadIdentityMap.
    /// </summary>
    public abstract class BaseDataLookupHelper : IDataLookupHelper, IEntityLookupHelper
    {
        #region IDataLookupHelper Members

        /// <summary>
        /// Cache shared by every id finder here. The WorkingData setter does not clear it, so an
        /// entry cached earlier is still returned after the working data is replaced. Only
        /// SetExternalUsersAndGroups clears entries, and only those of type Subject.
        /// </summary>
        private readonly IdentityMap _identityMap = new IdentityMap();


        /// <summary>
        /// Never null once constructed, because the WorkingData setter replaces a null value with
        /// an empty set.
        /// </summary>
        private WorkingDataSet _workingData = new WorkingDataSet();

        // Provides a default constructor, because this class can be derived 
        // with a custom constructor.
        public BaseDataLookupHelper()
        {
            WorkingData = new WorkingDataSet();
        }

        [XmlIgnore]
        public virtual User User
        {
            get
            {
                return WorkingData.User;
            }

            set
            {
                // Assigning the user re-optimizes the working data for that user, except when the
                // database is flagged IsZalvatroCloudDatabase. In that case optimization runs in
                // SetExternalUsersAndGroups instead.
                WorkingData.User = value;

                if (!(Settings?.IsZalvatroCloudDatabase ?? false))
                {
                    WorkingData.Optimize(this);
                }
            }
        }

        /// <summary>
        /// In cloud-database mode only the user's own flag counts, and having no user means not an
        /// administrator.
        /// </summary>
        public virtual bool IsAdministrator 
        {
            get
            {
                var user = User;
								var entitiesMasterSecured = Settings?.IsZalvatroCloudDatabase ?? false;

				bool isAdmin = user?.IsAdministrator ?? false;

                if (entitiesMasterSecured)
                    return isAdmin;
                else
                {
                    // In other databases, an empty user list or no current user both grant
                    // administrator rights. Example: Users is empty and User has IsAdministrator
                    // false, so this returns true here but false in cloud mode.
                    return 
									!Users.Any() 
									|| user == null
									|| (user != null && user.IsAdministrator);
                }				
            }
        }

		/// <summary>
		/// Only derived classes can set this flag, and it starts as false.
		/// </summary>
		[XmlIgnore]
        public bool IsImpersonating { get; protected set; } = false;

        public virtual bool IsSecured
        {
            get { return this.WorkingData.IsSecured; }
        }

        public virtual ContentManager.DataModel.Company Company
        {
            get
            {
                return this.WorkingData.Company;
            }
            set
            {
                this.WorkingData.Company = value;
            }
        }

        /// <summary>
        /// Holds both plain content and categories; the finders below split them by type.
        /// </summary>
        [XmlIgnore]
        protected IEnumerable<Content> Contents
        {
            get
            {
                return this.WorkingData.Contents;
            }
        }

        public virtual IList<ContentManager.DataModel.FormatTemplate> FindTemplateItems()
        {
            return (from t in Templates select t).ToList();
        }

        public virtual IList<ContentManager.DataModel.FormatTemplateCategory> FindTemplateCategories()
        {
            return (from t in TemplateCategories select t).ToList();
        }

        /// <summary>
        /// Returns ids of all non-category contents. Subcontent items are included, since only
        /// ContentCategory is filtered out.
        /// </summary>
        public virtual IList<System.Guid> FindContents()
        {
            return (from c in Contents
                    where !(c is ContentManager.DataModel.ContentCategory)
                    select c.UniqueId).ToList();
        }

        public virtual IList<System.Guid> FindContentCategories()
        {
            return (from c in Contents
                    where c is ContentManager.DataModel.ContentCategory
                    select c.UniqueId).ToList();
        }

        /// <summary>
        /// Returns ids of contents implementing ISubContent, whether or not they are also
        /// categories.
        /// </summary>
        public virtual IList<System.Guid> FindSubContents()
        {
            return (from c in Contents
                    where c is ContentManager.DataModel.ISubContent
                    select c.UniqueId).ToList();
        }

		/// <summary>
		/// A top category is one not listed as a child of any other category. Example: with
		/// categories A, B and C, where A's Contents values include B's id, the result is A and C.
		/// </summary>
		public virtual IList<System.Guid> FindTopCategories()
		{
			var allCategoryIds = this.FindContentCategories();

			var allCategories = new List<Guid>(allCategoryIds);
			foreach (var categoryId in allCategoryIds)
			{
				// Goes through FindContent, so each category resolved here is also cached.
				var item = this.FindContent(categoryId);
				var category = item as ContentManager.DataModel.ContentCategory;
				if (category != null)
				{
                    // Child ids that are not categories are not in the list, so removing them has
                    // no effect.
                    foreach(var id in category.Contents.Values)
                        allCategories.Remove(id);
				}
			}
			return allCategories;
		}

		/// <summary>
		/// Resolves each app id through FindApp, so cached instances are returned; ids that no
		/// longer resolve are skipped.
		/// </summary>
		public virtual IList<SignApp> FindAppItems()
        {
            var results = new List<SignApp>();
            foreach (var id in this.FindApps())
            {
                var app = this.FindApp(id);
                if (app != null)
                {
                    results.Add(app);
                }
            }
            return results;
        }

        public virtual IList<Guid> FindApps()
        {
            return (from a in Apps select a.UniqueId).ToList();
        }

        public virtual IList<DataModel.Apps.SignAppCategory> FindAppCategories()
        {
            return (from a in AppCategories select a).ToList();
        }

        /// <summary>
        /// Returns the content objects themselves, unlike FindContents, which returns their ids.
        /// </summary>
        public virtual IList<ContentManager.DataModel.Content> FindContentItems()
        {
            return (from c in Contents 
                    where !(c is ContentManager.DataModel.ContentCategory) 
                    select c).ToList();
        }

        /// <summary>
        /// Covers the same set as FindContentCategories, but each id is resolved through the cached
        /// finder and returned as an object.
        /// </summary>
        public IList<DataModel.ContentCategory> FindContentCategoryItems()
        {
            var result = new List<ContentManager.DataModel.ContentCategory>();
            foreach (var id in this.FindContentCategories())
            {
                var category = this.FindContent(id) as ContentManager.DataModel.ContentCategory;
                if (category != null)
                {
                    result.Add(category);
                }
            }
            return result;
        }

        [XmlIgnore]
        protected IEnumerable<SignApp> Apps
        {
            get
            {
                return WorkingData.Apps;
            }
        }


		[XmlIgnore]
        public IEnumerable<DataModel.Apps.SignAppCategory> AppCategories
		{
			get
			{
                return WorkingData.AppCategories;
			}
		}
		
		[XmlIgnore]
        protected IEnumerable<ContentManager.DataModel.FormatTemplate> Templates
        {
            get
            {
                return this.WorkingData.Templates;
            }
        }

        [XmlIgnore]
        public IEnumerable<ContentManager.DataModel.FormatTemplateCategory> TemplateCategories
        {
            get
            {
                return this.WorkingData.TemplateCategories;
            }
        }
		
	        [XmlIgnore]
        public IEnumerable<ContentManager.DataModel.User> Users
		{
			get
			{
				return this.WorkingData.Users;
			}
		}

		[XmlIgnore]
        public IEnumerable<ContentManager.DataModel.Security.Group> Groups
		{
			get
			{
				return this.WorkingData.Groups;
            }
        }

		[XmlIgnore]
        public IEnumerable<DataModel.Security.AccessControlList> AccessControlLists
		{
			get
			{
				return this.WorkingData.AccessControlLists;
			}
		}

        /// <summary>
        /// Finds a Company or Content using its unique ID.
        /// </summary>
        /// <param name="id">The unique ID for which to search.</param>
        /// <returns>The matching Company or Content, or <b>null</b> if not found.</returns>
        public virtual ContentManager.DataModel.ExternallyReferencedLevel Find(System.Guid id)
        {
            // The order of the chain below matters: the first finder that returns a match wins, so
            // the kind checked earlier takes the id.
            DataModel.ExternallyReferencedLevel result = null;
            if (Guid.Empty != id)
            {
                // Checked first with the base type, so a cache hit skips the whole chain.
                result = this._identityMap.RetrieveItem<ExternallyReferencedLevel>(id);
                if (result == null)
                {
                    // The current company is matched directly before the chain starts; FindCompany
                    // repeats this same check.
                    var c = this.Company;
                    result = (c != null && c.UniqueId == id) ? c : null;
                    if (result == null)
                    {
                        result = this.FindCompany(id);
                    }
                    if (result == null)
                    {
                        result = this.FindLocation(id);
                    }
                    if (result == null)
                    {
                        result = this.FindRegion(id);
                    }
                    if (result == null)
                    {
                        result = this.FindTemplate(id);
                    }
                    if (result == null)
                    {
                        result = this.FindApp(id);
                    }
                    if (result == null)
                    {
                        result = this.FindContent(id);
                    }
                    if (result == null)
                    {
                        result = this.FindTemplateCategory(id);
                    }
					if (result == null)
					{
						result = this.FindAppCategory(id);
					}
					if (result == null)
					{
						result = this.FindGroup(id);
					}
					if (result == null)
                    {
                        result = this.FindUser(id);
                    }
                    if (result == null)
                    {
                        result = this.FindMachine(id);
                    }
                    if (result == null)
                    {
                        result = this.FindChannel(id);
                    }
                    if (result == null)
                    {
                        result = this.FindPlaylist(id);
                    }
					if (result == null)
					{
						// The name fallbacks compare against the Guid's default text form
						// (lowercase hex with hyphens). They can only match an entity whose Name
						// is literally that text.
						result = FindChannelByName(id.ToString());
					}
					if (result == null)
					{
						result = FindMachineByName(id.ToString());
					}
					if (result == null)
					{
						result = this.FindTemplateByName(id.ToString());
					}
					if (result == null)
					{
						result = FindAppByName(id.ToString());
					}
					if (result == null)
					{
						result = FindContentByName(id.ToString());
					}
					// Scheduled items are searched only when a company is loaded.
					if (result == null && this.Company != null)
					{
						result = this.FindScheduledItem(id);
                    }

                    if (result != null)
                    {
                        // Whatever matched is cached, so the next Find for this id returns
                        // straight from the map.
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds a Location using its unique ID.
        /// </summary>
        /// <param name="id">The unique ID for which to search.</param>
        /// <returns>The matching Location, or <b>null</b> if not found.</returns>
        public virtual ContentManager.DataModel.Location FindLocation(System.Guid id)
        {
            ContentManager.DataModel.Location result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<ContentManager.DataModel.Location>(id);
                if (result == null)
                {
                    // Reached only on a cache miss. A null result is not cached, so repeated
                    // misses query the working data each time.
                    result = this.WorkingData.FindLocation(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Finds a ScheduledContent using its unique ID.
		/// </summary>
		/// <param name="id">The unique ID for which to search.</param>
		/// <returns>The matching ScheduledContent, or <b>null</b> if not found.</returns>
		public ScheduledContent FindScheduledItem(System.Guid id)
        {
			ScheduledContent result = null;
			if (Guid.Empty != id)
			{
				result = this._identityMap.RetrieveItem<ScheduledContent>(id);
				if (result == null)
				{
					// Follows the same empty-id, cache, then working-data pattern as the generic
					// Find<T> helper.
					result = this.WorkingData.FindScheduledItem(id);
					if (result != null)
					{
						this._identityMap.UpdateItem(result);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Finds a Machine using its unique ID.
		/// </summary>
		/// <param name="id">The unique ID for which to search.</param>
		/// <returns>The matching Machine, or <b>null</b> if not found.</returns>
		public ContentManager.DataModel.Machine FindMachine(System.Guid id)
        {
			ContentManager.DataModel.Machine result = null;
			if (Guid.Empty != id)
			{
				result = this._identityMap.RetrieveItem<ContentManager.DataModel.Machine>(id);
				if (result == null)
				{
					// Machines resolved here are cached under their own id. Find(Guid) tries this
					// before FindMachineByName.
					result = this.WorkingData.FindMachine(id);
					if (result != null)
					{
						this._identityMap.UpdateItem(result);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Finds a Channel using its unique ID.
		/// </summary>
		/// <param name="id">The unique ID for which to search.</param>
		/// <returns>The matching Channel, or <b>null</b> if not found.</returns>
		public ContentManager.DataModel.Channel FindChannel(System.Guid id)
        {
            ContentManager.DataModel.Channel result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<ContentManager.DataModel.Channel>(id);
                if (result == null)
                {
                    // On a cache miss the working data is asked, and a found channel is stored for
                    // later calls.
                    result = this.WorkingData.FindChannel(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;
        }
         
		/// <summary>
		/// Finds a Subscription using its unique ID.
		/// </summary>
		/// <param name="id">The unique ID for which to search.</param>
		/// <returns>The matching Subscription, or <b>null</b> if not found.</returns>
		public ContentManager.DataModel.Subscription FindSubscription(System.Guid id)
        {
			ContentManager.DataModel.Subscription result = null;
			if (Guid.Empty != id)
			{
				result = this._identityMap.RetrieveItem<ContentManager.DataModel.Subscription>(id);
				if (result == null)
				{
					// Subscriptions are not part of the Find(Guid) chain; only direct callers of
					// this method reach them.
					result = WorkingData.FindSubscription(id);
					if (result != null)
					{
						this._identityMap.UpdateItem(result);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Neither cached nor guarded: the name goes straight to the working data.
		/// </summary>
		public Channel FindChannelByName(string name)
		{
			return
                WorkingData.FindChannelByName(name);
		}

		public Machine FindMachineByName(string name)
		{
			return
				WorkingData.FindMachineByName(name);
		}

		/// <summary>
		/// Finds an Playlist using its unique ID.
		/// </summary>
		/// <param name="id">The unique ID for which to search.</param>
		/// <returns>The matching Playlist, or <b>null</b> if not found.</returns>
		public ContentManager.DataModel.Playlist FindPlaylist(System.Guid id)
        {
            ContentManager.DataModel.Playlist result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<ContentManager.DataModel.Playlist>(id);
                if (result == null)
                {
                    // Playlists are the last id-based kind tried in Find(Guid), before the name
                    // fallbacks.
                    result = this.WorkingData.FindPlaylist(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds a ResourceDataSource using its unique ID.
        /// </summary>
        /// <param name="id">The unique ID for which to search.</param>
        /// <returns>The matching ResourceDataSource, or <b>null</b> if not found.</returns>
        public ResourceDataSource FindResourceSet(System.Guid id)
        {
            ResourceDataSource result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<ResourceDataSource>(id);
                if (result == null)
                {
                    // Resource sets are not part of the Find(Guid) chain either; this is their
                    // only cached entry point.
                    result = this.WorkingData.FindResourceSet(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds a FormatTemplateRegion using its unique ID.
        /// </summary>
        /// <param name="id">The unique ID for which to search.</param>
        /// <returns>The matching FormatTemplateRegion, or <b>null</b> if not found.</returns>
        public virtual ContentManager.DataModel.FormatTemplateRegion FindRegion(System.Guid id)
        {
            ContentManager.DataModel.FormatTemplateRegion result = this._identityMap.RetrieveItem<ContentManager.DataModel.FormatTemplateRegion>(id);
            if (result == null)
            {
                result = this.WorkingData.FindRegion(id);
                if (result != null)
                {
                    this._identityMap.UpdateItem(result);
                }
            }
            return result;
        }
        /// <summary>
        /// Shared form of the lookup pattern: findMethod runs only for a non-empty id that is
        /// missing from the cache, and only a non-null result is cached.
        /// </summary>
        private T Find<T>(System.Guid id, Func<System.Guid, T> findMethod) where T : ExternallyReferencedLevel
        {
            T result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<T>(id);
                if (result == null)
                {
                    result = findMethod(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Only the currently loaded company can match; no other source is searched.
        /// </summary>
        public virtual ContentManager.DataModel.Company FindCompany(System.Guid id)
        {
            ContentManager.DataModel.Company result = null;
            if (Guid.Empty != id)
            {
                var c = this.Company;
                if (c != null && id == c.UniqueId)
                {
                    result = c;
                }
            }
            return result;
        }
        public virtual ContentManager.DataModel.Content FindContent(System.Guid id)
        {
            // The method group captures the WorkingData instance current at call time, so a
            // replaced data set is used on the next call.
            return this.Find<ContentManager.DataModel.Content>(id, this.WorkingData.FindContent);
        }

        /// <summary>
        /// Finds a FormatTemplate using its unique ID.
        /// </summary>
        /// <param name="id">The unique ID for which to search.</param>
        /// <returns>The matching FormatTemplate, or <b>null</b> if not found.</returns>
        public virtual ContentManager.DataModel.FormatTemplate FindTemplate(System.Guid id)
        {
            return this.Find<ContentManager.DataModel.FormatTemplate>(id, this.WorkingData.FindTemplate);
        }

        /// <summary>
        /// Finds a FormatTemplateCategory using its unique ID.
        /// </summary>
        /// <param name="id">The unique ID for which to search.</param>
        /// <returns>The matching FormatTemplateCategory, or <b>null</b> if not found.</returns>
        public virtual ContentManager.DataModel.FormatTemplateCategory FindTemplateCategory(System.Guid id)
        {
            return this.Find<ContentManager.DataModel.FormatTemplateCategory>(id, this.WorkingData.FindTemplateCategory);
        }

        public SignApp FindApp(System.Guid id)
        {
            return this.Find<SignApp>(id, this.WorkingData.FindApp);
        }

		public DataModel.Apps.SignAppCategory FindAppCategory(System.Guid id)
		{
			return this.Find<DataModel.Apps.SignAppCategory>(id, this.WorkingData.FindAppCategory);
		}

		/// <summary>
		/// Finds the User using its unique ID.
		/// </summary>
		/// <param name="id">The unique ID for which to search.</param>
		/// <returns>The matching User, or <b>null</b> if not found.</returns>
		public ContentManager.DataModel.User FindUser(System.Guid id)
        {
            return this.Find<ContentManager.DataModel.User>(id, this.WorkingData.FindUser);
        }

        public ContentManager.DataModel.Security.Group FindGroup(System.Guid id)
        {
            return this.Find<ContentManager.DataModel.Security.Group>(id, this.WorkingData.FindGroup);
        }
        public ContentManager.DataModel.Security.Subject FindSubject(System.Guid id)
        {
            // Users are tried before groups, and both are cached as Subject. An id cached as a
            // user is therefore returned before groups are searched.
            var result = this.Find<ContentManager.DataModel.Security.Subject>(id, this.WorkingData.FindUser);
            if (result == null)
            {
                result = this.Find<ContentManager.DataModel.Security.Subject>(id, this.WorkingData.FindGroup);
            }
            return result;
        }
        /// <summary>
        /// Scans every group on each call, testing membership with Group.Contains; the result is
        /// not cached.
        /// </summary>
        public IList<ContentManager.DataModel.Security.Group> FindGroupsForUser(ContentManager.DataModel.User user)
        {
            return (from g in this.Groups
                    where g.Contains(user)
                    select g).ToList();
        }

        public DataModel.Security.AccessControlList FindAcl(System.Guid id)
        {
            return this.Find<ContentManager.DataModel.Security.AccessControlList>(id, this.WorkingData.FindAcl);
        }

        /// <summary>
        /// Bypasses the identity map and passes straight to the working data.
        /// </summary>
        public DataModel.Security.AccessControlList FindAclForLevel(ExternallyReferencedLevel level)
        {
            return this.WorkingData.FindAclForLevel(level);
        }

		  /// <summary>
		  /// Matching uses current-culture, case-insensitive comparison. Top-level apps are checked
		  /// first, then each category's descendant apps in enumeration order, and the first hit is
		  /// returned.
		  /// </summary>
		  public SignApp FindAppByName(string name)
		  {
		  	var app = this.Apps.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
		  	if (app == null)
		  	{
		  		foreach (var appCategory in this.AppCategories)
		  		{
		  			app = appCategory.DescendantApps.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
		  			if (app != null)
		  				break;
		  		}
		  	}
		  	return app;
		  }

		  public FormatTemplate FindTemplateByName(string name)
		  {
		  	// Follows the same order as FindAppByName: top-level templates first, then each
		  	// category's descendants.
		  	var template = this.Templates.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
		  	if (template == null)
		  	{
		  		foreach (var templateCategory in this.TemplateCategories)
		  		{
		  			template = templateCategory.DescendantTemplates.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
		  			if (template != null)
		  				break;
		  		}
		  	}
		  	return template;
		  }

		  public Content FindContentByName(string name)
		  {
		  	// Contents includes categories, so a category with a matching name can be returned.
		  	return this.Contents.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
		  }

		/// <summary>
		/// Returns null, not an empty list, when no company is loaded; otherwise a new list built
		/// from the company's web signs.
		/// </summary>
		public virtual IList<WebSign> FindAllWebSigns()
		{
			IList<WebSign> result = null;
			var company = this.Company;
			if (company != null)
            {
                result = new List<ContentManager.DataModel.WebSign>(company.WebSigns);
            }
			return result;
		}

		/// <summary>
		/// Wraps the batch overload for a single item. The result is never null: an empty list
		/// means no references, or a null content.
		/// </summary>
		public virtual IList<ILevel> FindContentReferences(ContentManager.DataModel.Content content)
		{
            IList<ILevel> result = new List<ILevel>();
            if (content != null)
            {
                if (!this.FindContentReferences(new[] { content }).TryGetValue(content.UniqueId, out var  refs))
                {
                    refs = new List<ILevel>();
                }
                result = refs;
            }
            return result;
        }

        /// <summary>
        /// Returns a dictionary keyed by content id. It holds entries only for contents that have
        /// at least one referrer.
        /// </summary>
        public virtual IDictionary<Guid, IList<ILevel>> FindContentReferences(IEnumerable<ContentManager.DataModel.Content> contents)
        {
            IDictionary<Guid, IList<ILevel>> contentRefs = new Dictionary<Guid, IList<ILevel>>();
            // Look for subcategories and content that might have references to these contents 
            if (contents != null)
            {
                foreach (var content in contents)
                {
                    IList<ILevel> itemRefs = new List<ILevel>();

                    // The company's own search result replaces the empty list, so the Adds below
                    // append to the list it returned.
                    var company = Company;
                    if (company != null)
                        itemRefs = company.FindContentReferences(content, this);

                    // Look for subcategories
                    foreach (var item in this.FindContentItems())
                    {
                        // Only items from FindContentItems are scanned, so category objects are
                        // not checked here.
                        if (item != null && item.Contents.Values.Contains(content.UniqueId))
                        {
                            itemRefs.Add(item);                            
                        }
                    }

                    // Look for app Content references
                    foreach (var app in this.FindAppItems())
                    {
                        // Apps are resolved through FindAppItems, so each check runs against
                        // cached instances.
                        if (app != null && app.HasContentReference(content.UniqueId))
                        {
                            itemRefs.Add(app);
                        }
                    }

                    // Look for Admin Default
                    if (Settings != null && Settings.DefaultContentItems.Any(x => x.Contents.Values.Contains(content.UniqueId))) 
                        itemRefs.Add(Settings);

                    // Contents with no referrers are left out; the single-item overload turns that
                    // absence into an empty list.
                    if (itemRefs.Count > 0)
                        contentRefs[content.UniqueId] = itemRefs;
                }
            }
            return contentRefs;
        }

		public ICollection<ScheduledContent> FindScheduledOccurrences(Content item)
		{
			return this.WorkingData.FindScheduledOccurrences(item);
		}

		public ICollection<Subscription> FindSubscriptions(Channel channel)
		{
			return this.WorkingData.FindSubscriptions(channel);
		}

		#endregion

		#region BaseDataLookupHelper Members

		/// <summary>
		/// Assigning null stores a fresh empty set, so members reading WorkingData never see null.
		/// </summary>
		protected WorkingDataSet WorkingData
        {
            get
            {
                return this._workingData;
            }
            set
            {
                this._workingData = value ?? new WorkingDataSet();
            }
        }

        protected IdentityMap EntityIdentityMap
        {
            get
            {
                return this._identityMap;
            }
        }

        /// <summary>
        /// Fills the cache from whatever working data is set at the moment of the call.
        /// </summary>
        protected void LoadIdentityMap()
        {
            this.EntityIdentityMap.Load(this.WorkingData);
        }

        /// <summary>
        /// May be null. Most members here guard it with null checks, but
        /// FindApprovedFilteredContentItems reads it directly.
        /// </summary>
        public DatabaseSettings Settings
        {
            get
            {
                return this.WorkingData.Settings;
            }
        }

        public virtual StorageVersionInfo StorageVersion
		{
			get
			{
                return _workingData.StorageVersion;
			}
			set
			{
            }
		}

        /// <summary>
        /// Candidates come from three sources: each app's configuration, each channel's scheduled
        /// app configurations, and each scheduled app's configuration. Company must be non-null
        /// because IterateLevels is called on it.
        /// </summary>
        public IEnumerable<IWorkflowItem> FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria searchCriteria)
        {
            List<IWorkflowItem> workflowItems = new List<IWorkflowItem>();
            List<IWorkflowItem> candidateItems = new List<IWorkflowItem>();

            // Add app configuration workflow items to the candidate list
            candidateItems.AddRange(this.FindAppItems().Select(x => x.Configuration));

            // Iterate through the Levels in the working tree to obtain additional workflow items
            this.Company.IterateLevels((ILevel level, out bool keepGoing) =>
            {
                // Always set to true, so every level in the company tree is visited.
                keepGoing = true;
				var channel = level as ContentManager.DataModel.Channel;
				if (channel != null)
				{
					candidateItems.AddRange(channel.ScheduledAppConfigurations.Values);
				}
				var scheduledApp = level as ScheduledSignApp;
                if (scheduledApp != null)
                {
                    candidateItems.Add(scheduledApp.Configuration);
                }
            });

            foreach (var t in candidateItems)
            {
                // Approver and Submitter are matched against the current User. Admin accepts any
                // item that is in a workflow, whatever the user. Any other criterion yields
                // nothing.
                switch (searchCriteria)
                {
                    case WorkflowTaskSearchCriteria.Approver:
                        if (WorkflowUtils.IsApprover(t, this.User))
                            workflowItems.Add(t);
                        break;
                    case WorkflowTaskSearchCriteria.Submitter:
                        if (WorkflowUtils.IsRequestor(t, this.User))
                            workflowItems.Add(t);
                        break;
                    case WorkflowTaskSearchCriteria.Admin:
                        if (WorkflowUtils.IsInWorkflow(t))
                            workflowItems.Add(t);
                        break;
                    default:
                        break;
                }
            }
            return workflowItems;
        }

        /// <summary>
        /// Machines are checked before channels, and both are returned as Channel. A level is kept
        /// if, for any key, its resolved variable value is in that key's allowed set. Example: with
        /// {"Region": {"East","West"}} and a channel whose Region resolves to "East", that channel
        /// is returned.
        /// </summary>
        public IEnumerable<Channel> FindChannelsAndMachinesForVariableValues(IDictionary<string, ISet<string>> variableValues)
        {
            var channels = new List<Channel>();

            foreach (var channel in Company.DescendantMachines.Concat(Company.DescendantChannels))
            {
                foreach (var variableValue in variableValues)
                {
                    var channelVariables = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);
                    var channelVariablesValueMap = new Dictionary<string, string>();

                    // Variables are collected again for every key tested; the collection does not
                    // depend on the key.
                    channel.CollectAllVariables(channelVariables, Settings);
                    foreach (var channelVarible in channelVariables)
                    {
                        // Keeps only the resolved value from each tuple; the defining level is
                        // dropped.
                        channelVariablesValueMap[channelVarible.Key] = channelVarible.Value.Item2;
                    }

                    if (channelVariablesValueMap.TryGetValue(variableValue.Key, out var value) && variableValue.Value.Contains(value))
                    {
                        channels.Add(channel);
                        // Stops testing keys once the level matches, so each level is added at
                        // most once.
                        break;
                    }
                }
            }

            return channels;
        }

        /// <summary>
        /// Replaces the user and group sets, then drops cached Subject entries so that FindUser,
        /// FindGroup and FindSubject read the new sets.
        /// </summary>
        public void SetExternalUsersAndGroups(IEnumerable<User> users, IEnumerable<Group> groups)
        {
            WorkingData.SetExternalUsersAndGroups(users, groups);
            EntityIdentityMap.Clear<Subject>();

            // In cloud-database mode optimization runs here rather than in the User setter.
            if (Settings?.IsZalvatroCloudDatabase ?? false)
            {
                WorkingData.Optimize(this);
            }
        }

        /// <summary>
        /// Builds a minimal set from the current user alone. Each of the user's GroupIds becomes a
        /// new Group holding only that id and this user. User must be non-null, because its
        /// GroupIds are read.
        /// </summary>
        public void SetUsersAndGroupsForLoggedInUser()
        {
            var user = User;
            var users = new List<User>() { user };
            var groups = new List<Group>();

            foreach (var groupId in user.GroupIds)
            {
                var group = new Group() { UniqueId = groupId };
                group.AddUser(user);
                groups.Add(group);
            }

            SetExternalUsersAndGroups(users, groups);
        }

        /// <summary>
        /// Returns one ContentTreeItem for each distinct root above the items that pass the filter.
        /// </summary>
        public IEnumerable<ContentTreeItem> FindApprovedFilteredContentItems(IEnumerable<Content> contentItems, Predicate<Content> predicate)
        {
            // When workflow is off, only the predicate and the subcontent exclusion apply. When it
            // is on, the item must also be an original item with Approved status.
            static bool IsApprovedContentAndPassesPredicate(Content content, Predicate<Content> predicate, bool isWorkflowEnabled)
            {
                return (
                    (!isWorkflowEnabled) || 
                    (content.IsOriginalItem && content.WorkflowStatus == ApprovalStatus.Approved)
                    ) && !(content is ISubContent) && predicate(content);
            }

            ArgumentNullException.ThrowIfNull(contentItems, nameof(contentItems));
            ArgumentNullException.ThrowIfNull(predicate, nameof(predicate));

            // Settings must be non-null here, because it is read without a null check.
            var isWorkflowEnabled = this.Settings.WorkflowEnabled;
            var approvedFilteredContentItems = new List<ContentTreeItem>();
            // Ids of the categories present in the input, passed to each tree item.
            var topCategoryIds = new HashSet<Guid>(contentItems.Where(x => x is ContentCategory).Select(y => y.UniqueId));
            var addedParentIds = new HashSet<Guid>();

            foreach (var content in contentItems.Where(x => IsApprovedContentAndPassesPredicate(x, predicate, isWorkflowEnabled)))
            {
                var topLevelCategory = content;
                // Follows Parent links to the root; the root becomes the key of the tree item.
                while (topLevelCategory.Parent != null)
                {
                    topLevelCategory = topLevelCategory.Parent as Content;
                }

                // Two matches under the same root produce only one tree item.
                if (!addedParentIds.Contains(topLevelCategory.UniqueId))
                {
                    var item = new ContentTreeItem(topLevelCategory,
                                                   predicateItem => IsApprovedContentAndPassesPredicate(predicateItem, predicate, isWorkflowEnabled),
                                                   topCategoryIds);
                    if (item != null)
                    {
                        approvedFilteredContentItems.Add(item);
                    }

                    addedParentIds.Add(topLevelCategory.UniqueId);
                }
            }

            return approvedFilteredContentItems;
        }

        #endregion
    }
}
