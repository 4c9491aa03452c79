/*
 * Models a playlist of scheduled items and subscriptions that sits under a location or machine in
 * a level tree; it keeps the two child lists apart and exposes them together as Nodes. Child add,
 * delete, replace and move calls pick the list by child type and use base-class helpers, and adds
 * then fix the parent references of the children. The static Assemble and
 * AssembledPlaylistHasScheduledItems merge a channel's own playlist with the enabled playlists of
 * its parent locations, by each playlist's behavior. Serialization goes through array properties
 * whose Specified flags read the top location's serialization flags, and the search helpers walk
 * nested content through IterateScheduledContent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Base;
using static Logging;

namespace ContentManager.DataModel
{
   /// <summary>
   /// A collection of scheduled content that the player departs from the normal sequence of content to play
   /// </summary>
   [Serializable]
   [XmlInclude(typeof(SignageMenu))]
   public class Playlist : ExternallyReferencedLevel, ICompanyItem
   {
      #region fields and ctors

      /// <summary>
      /// Starts true, so a new playlist takes part in assembly until it is disabled.
      /// </summary>
      private bool _enabled = true;
      private Guid? _companyId;
      private PlaylistBehavior _behavior;

      // some collections to cache scheduled items and subscriptions
      protected IList<ScheduledContent> _scheduledItems = new List<ScheduledContent>();
      /// <summary>
      /// DeserializeList adds into these same list instances during XML reading rather than
      /// assigning new lists.
      /// </summary>
      protected IList<Subscription> _subscriptions = new List<Subscription>();

      // Expert level filtering of serializable collections
      private SerializationFlags _serializationFlags = SerializationFlags.LoadWithApps;

      internal const string NameTemplate = "Playlist";


      public Playlist() : base(NameTemplate)
      {
      }

      #endregion


      /// <summary>
      /// Follows the XmlSerializer Specified pattern; returning true makes ParentId get written on
      /// every serialization.
      /// </summary>
      public override bool ParentIdSpecified
      {
         get { return true; }
      }


      #region Properties

      [ExternalProperty("property_enabled")]
      public virtual bool Enabled
      {
         get { return _enabled; }
         set { ProcessChange(ref _enabled, value, "Enabled"); }
      }


      /// <summary>
      /// Determines how this playlist behaves relative to others at a location
      /// </summary>
      [XmlIgnore]   // serialized as string property
      [ExternalProperty("property_playlistBehavior")]
      public virtual PlaylistBehavior Behavior
      {
         get { return _behavior; }
         set { ProcessChange(ref _behavior, value, "Behavior"); }
      }

      [XmlElement("Behavior")]
      public virtual string SerializableBehavior
      {
         get { return Behavior.ToString(); }
         // Reading XML parses the enum name with AfterPlayer passed as the default, and it writes
         // the field directly, so ProcessChange is not called as it is by the Behavior setter.
         set { _behavior = EnumUtils.Convert(this, value, PlaylistBehavior.AfterPlayer); }
      }


      /// <summary>
      /// The machine using this playlist or null if the playlist isn't in use
      /// </summary>
      [XmlIgnore]
      public virtual Machine Machine
      {
         get
         {
            // Null when the parent is a location or anything other than a machine.
            return Parent as Machine;
         }
      }

      /// <summary>
      /// The parent location or null if none
      /// </summary>
      [XmlIgnore]
      public virtual Location Location
      {
         get { return Parent as Location; }
         // Assigning a location replaces Parent, so Machine then returns null.
         set { Parent = value; }
      }


      /// <summary>
      /// Lets null through; otherwise it applies the same type check as AssertValidScheduledItem.
      /// </summary>
      public static void AssertValidScheduledItemOrNull(ScheduledContent value)
      {
         if (null != value)
         {
            AssertValidScheduledItem(value);
         }
      }


      public static void AssertValidScheduledItem(ScheduledContent value)
      {
         if (null == value)
         {
            throw new ArgumentNullException("value");
         }

         // Only ScheduledFormatTemplate and ScheduledSignApp, or types derived from them, may sit
         // directly in a playlist; any other ScheduledContent throws ArgumentException.
         if (!(value is ScheduledFormatTemplate) && !(value is ScheduledSignApp))
         {
            throw new ArgumentException("Type " + value.GetType() + " is not allowed as a scheduled item for a playlist.");
         }
      }

      /// <summary>
      /// A null iterator does nothing; otherwise each top-level item passes the iterator down
      /// through its nested contents. This loop goes through every top-level item whatever
      /// keepGoing is set to, so any early stop happens only inside one item's own walk.
      /// </summary>
      public virtual void IterateScheduledContent(LevelIterator<ScheduledContent> iterator)
      {
         if (null != iterator)
         {
            foreach (ScheduledContent schedContent in ScheduledItems)
            {
               schedContent.IterateScheduledContents(iterator);
            }
         }
      }


      // Nodes = all the children of this playlist
      [XmlIgnore]
      public override IList<ILevel> Nodes
      {
         // Builds a new read-only snapshot on each call, with scheduled items first and then
         // subscriptions; e.g. 2 items and 1 subscription give the items indices 0 and 1 and the
         // subscription index 2.
         get { return ScheduledItems.Cast<ILevel>().Concat(Subscriptions).ToList().AsReadOnly(); }
      }


      /// <summary>
      /// Filtered view of ScheduledItems to include only the contained items of type ScheduledFormatTemplate
      /// </summary>
      [XmlIgnore]
      public virtual IEnumerable<ScheduledFormatTemplate> ScheduledFormatTemplates
      {
         get
         {
            // A lazy filter over the live list: it sees later additions, and as with any List
            // enumeration, the list must not change while it is being enumerated.
            return _scheduledItems.OfType<ScheduledFormatTemplate>();
         }
      }


      /// <summary>
      /// Filtered view of ScheduledItems to include only the contained items of type ScheduledSignApp
      /// </summary>
      [XmlIgnore]
      public virtual IEnumerable<ScheduledSignApp> ScheduledApps
      {
         get
         {
            return _scheduledItems.OfType<ScheduledSignApp>();
         }
      }


      [XmlIgnore]
      public virtual IEnumerable<ScheduledContent> ScheduledItems
      {
         get { return _scheduledItems; }
         // Callers outside the class and its assembly's subclasses use SetScheduledItems instead.
         protected internal set { ReplaceMineWithTheirs(_scheduledItems, value); }
      }


      public virtual void SetScheduledItems(IEnumerable<ScheduledContent> value)
      {
         ScheduledItems = value;
      }


      /// <summary>
      /// All the ScheduledContent items in the list (includes contained items within containers).
      /// </summary>
      public virtual IEnumerable<ScheduledContent> DescendantScheduledItems
      {
         // Each enumeration rescans the tree, giving every top-level item followed by its
         // descendants.
         get { return ScanScheduledItems(); }
      }


      [XmlArray("Subscriptions")]
      public virtual Subscription[] SerializableSubscriptions
      {
         // Returns a copy, so changing the array does not touch the playlist.
         get { return new List<Subscription>(Subscriptions).ToArray(); }
         // Appends to the existing list without clearing it first, unlike
         // SerializableScheduledItems.
         set { DeserializeList(_subscriptions, value); }
      }


      [XmlIgnore]
      public virtual IEnumerable<Subscription> Subscriptions
      {
         get { return _subscriptions; }
         protected internal set { ReplaceMineWithTheirs(_subscriptions, value); }
      }

      #endregion


      #region Methods

      // Nodes list is scheduled items then subscriptions combined into one list
      public override void AddChildLevel(ILevel child, Guid nextSiblingId)
      {
         // Scheduled templates and apps go into the scheduled items at the index IndexOfId finds
         // for nextSiblingId in that list, and subscriptions go into their own list the same way;
         // a child of any other type is left out and nothing happens.
         int posn;
         if (child is ScheduledFormatTemplate || child is ScheduledSignApp)
         {
            posn = IndexOfId(nextSiblingId, _scheduledItems);
            AddScheduledItem(posn, (ScheduledContent)child);
         }
         else
         {
            Subscription subscription = child as Subscription;
            if (subscription != null)
            {
               posn = IndexOfId(nextSiblingId, _subscriptions);
               AddSubscription(posn, subscription);
            }
         }
      }


      /// <summary>
      /// The index is into the matching list, not into Nodes; e.g. with 2 scheduled items, index 0
      /// for a subscription makes it first among the subscriptions but third in Nodes.
      /// </summary>
      public override void AddChildLevel(ILevel child, int index)
      {
         if (child is ScheduledFormatTemplate || child is ScheduledSignApp)
         {
            AddScheduledItem(index, (ScheduledContent)child);
         }
         else
         {
            Subscription subscription = child as Subscription;
            if (subscription != null)
            {
               AddSubscription(index, subscription);
            }
         }
      }


      public override void DeleteChildLevel(ILevel child)
      {
         // Uses the same type routing as AddChildLevel; a child matching neither list is ignored.
         if (child is ScheduledFormatTemplate || child is ScheduledSignApp)
         {
            DeleteScheduledItem((ScheduledContent)child);
         }
         else
         {
            Subscription subscription = child as Subscription;
            if (subscription != null)
            {
               DeleteSubscription(subscription);
            }
         }
      }


      public override void ReplaceChildLevel(ILevel child)
      {
         if (child is ScheduledFormatTemplate || child is ScheduledSignApp)
         {
            ScheduledContent content = (ScheduledContent)child;
            Replace(content, _scheduledItems, "Scheduled items");
         }
         else
         {
            Subscription subscription = child as Subscription;
            if (subscription != null)
            {
               Replace(subscription, _subscriptions, "Subscriptions");
            }
         }
      }


      public virtual void AddScheduledItem(ScheduledContent schItem)
      {
         AssertValidScheduledItem(schItem);

         // Appends at the current count; the index overload repeats the type check.
         AddScheduledItem(_scheduledItems.Count, schItem);
      }


      public virtual void AddScheduledItem(int index, ScheduledContent schItem)
      {
         AssertValidScheduledItem(schItem);

         // Mimic the subscription (tree) behavior: Inject this as the parent and give it to the nodes

         Add(index, schItem, _scheduledItems, "Scheduled items");

         // Runs after the insert so the new item's subtree picks up this playlist as its parent.
         FixParentRefsOfKids(this);
      }


      /// <summary>
      /// Like AddScheduledItem, but it inserts through AddForMove, the counterpart of
      /// DeleteScheduledItemForMove.
      /// </summary>
      public virtual void AddScheduledItemForMove(int index, ScheduledContent schItem)
      {
         AssertValidScheduledItem(schItem);

         // Mimic the subscription (tree) behavior: Inject this as the parent and give it to the nodes

         AddForMove(index, schItem, _scheduledItems, "Scheduled items");

         FixParentRefsOfKids(this);
      }


      public virtual void AddScheduledTemplate(ScheduledFormatTemplate template)
      {
         AddScheduledTemplate(_scheduledItems.Count, template);
      }


      /// <summary>
      /// Skips AssertValidScheduledItem because the parameter type already meets it.
      /// </summary>
      public virtual void AddScheduledTemplate(int index, ScheduledFormatTemplate template)
      {
         // Mimic the subscription (tree) behavior: Inject this as the parent and give it to the nodes

         Add(index, template, _scheduledItems, "Scheduled items");

         FixParentRefsOfKids(this);
      }


      public virtual void AddScheduledApp(ScheduledSignApp schApp)
      {
         AddScheduledApp(_scheduledItems.Count, schApp);
      }


      /// <summary>
      /// Skips AssertValidScheduledItem because the parameter type already meets it.
      /// </summary>
      public virtual void AddScheduledApp(int index, ScheduledSignApp schApp)
      {
         // Mimic the subscription (tree) behavior: Inject this as the parent and give it to the nodes

         Add(index, schApp, _scheduledItems, "Scheduled items");

         FixParentRefsOfKids(this);
      }


      /// <summary>
      /// Searches only the top-level list, so a nested content gives -1.
      /// </summary>
      public virtual int IndexOfScheduledItem(ScheduledContent schItem)
      {
         return _scheduledItems.IndexOf(schItem);
      }


      public virtual void AddSubscription(Subscription subscription)
      {
         AddSubscription(_subscriptions.Count, subscription);
      }


      /// <summary>
      /// Unlike the scheduled-item adders, this passes the playlist's own parent, or the playlist
      /// itself when it has none, to FixParentRefsOfKids.
      /// </summary>
      public virtual void AddSubscription(int index, Subscription subscription)
      {
         // Set of content that this playlist subs on
         Add(index, subscription, _subscriptions, "Subscriptions");

         // Fix all references of any kids
         FixParentRefsOfKids(Parent ?? this);
      }


      /// <summary>
      /// Find the expired scheduled content at the specified expiration date.
      /// <para>The expiration date/time is determined by the scheduled content's scheduling.</para>
      /// </summary>
      /// <param name="expireDate">The expiration date to query.</param>
      public virtual IEnumerable<ScheduledContent> FindExpiredScheduledContent(DateTime expireDate)
      {
         #region Build set of references from executables

         // Collects every scheduled content at any depth first, because behaviors on nested items
         // can also refer to content.
         var descendentScheduledContents = new List<ScheduledContent>();

         IterateScheduledContent(delegate(ScheduledContent sc, out bool keepGoing)
         {
            keepGoing = true;
            descendentScheduledContents.Add(sc);
         });

         ISet<Guid> referencedAddresses = new HashSet<Guid>();
         bool anyExecuteScriptsFound = false;
         foreach (var schContent in descendentScheduledContents)
         {
            // Combines the click, play and triggered behaviors of the item; the content's own
            // click behaviors are added below when the content is interactive.
            IEnumerable<InteractiveClickBehavior> allBehaviors
               = schContent.ClickBehaviors
                           .Concat(schContent.PlayBehaviors)
                           .Concat(schContent.TriggeredBehaviors.Select(trigger => trigger.Behavior));

            InteractiveContent ic = schContent.Content as InteractiveContent;
            if (null != ic)
            {
               allBehaviors = allBehaviors.Concat(ic.ClickBehaviors);
            }

            // An execute-script behavior at any depth sets the flag that skips the expiry search,
            // so the method then returns an empty list; the other behaviors of that item are not
            // scanned.
            if (allBehaviors.Any(beh => beh is ExecuteScriptBehavior))
            {
               anyExecuteScriptsFound = true;
               continue;
            }

            foreach (InteractiveClickBehavior beh in allBehaviors)
            {
               AddReferencesForBehavior(referencedAddresses, beh);
            }
         }

         #endregion

         #region Find the expired content

         var expiredScheduledContent = new List<ScheduledContent>();
         var resultList = new List<ScheduledContent>();
         if (!anyExecuteScriptsFound)
         {
            foreach (ScheduledContent schContent in ScheduledItems)
            {
               schContent.AddExpiredScheduledContent(expireDate, expiredScheduledContent);   
            }
            // Each top-level item adds its own expired descendants, and any item whose content id
            // is referenced by a behavior is dropped; e.g. expired A and B with a popup pointing
            // at B's content returns only A.
            resultList = expiredScheduledContent.Where(s => ! referencedAddresses.Contains(s.ContentUniqueId)).ToList();
         }


         #endregion

         return resultList;
      }

      /// <summary>
      /// Collects the content and template ids from play-content and popup-list addresses; strings
      /// that are not Guids are skipped, and other behavior types add nothing.
      /// </summary>
      private static void AddReferencesForBehavior(ISet<Guid> referencedAddresses, InteractiveClickBehavior behavior)
      {
         Guid guid;
         PlayContentClickBehavior playBehavior = behavior as PlayContentClickBehavior;
         if (null != playBehavior && null != playBehavior.Address)
         {
            if (Guid.TryParse(playBehavior.Address.ContentId, out guid))
            {
               referencedAddresses.Add(guid);
            }
            if (Guid.TryParse(playBehavior.Address.TemplateId, out guid))
            {
               referencedAddresses.Add(guid);
            }
         }
         else
         {
            PopupListClickBehavior popupBehavior = behavior as PopupListClickBehavior;
            if (null != popupBehavior)
            {
               foreach (ContentAddress address in popupBehavior.Addresses)
               {
                  if (Guid.TryParse(address.ContentId, out guid))
                  {
                     referencedAddresses.Add(guid);
                  }
                  if (Guid.TryParse(address.TemplateId, out guid))
                  {
                     referencedAddresses.Add(guid);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Assemble the playlist which is really the combination of parent playlists and this playlist 
      /// </summary>
      public static Playlist Assemble(Channel channel)
      {
         // Works on a clone, so the channel's playlist is left unchanged; items starts as the
         // channel's own scheduled items.
         var assemblyPlaylist = (Playlist)channel.Playlist.Clone();

         List<ScheduledContent> items = assemblyPlaylist.ScheduledItems.ToList();
         // Taken before the parent locations are processed, so EmptyPlayerOnly checks the
         // channel's own items even after OverridePlayer clears them.
         bool playerHasItems = items.Any();

         // Processing Sequence: Process all Before Containers in order of cascade AND then the Player's Playlist (first)
                              //  Process all After Containers in order of cascade     (last)
         var itemsBefore = new List<ScheduledContent>();
         var itemsAfter = new List<ScheduledContent>();

         // keepGoing stays true, so every parent location is visited, and each enabled playlist
         // adds clones of its items rather than the originals.
         channel.IterateParentLocations(delegate(Location loc, out bool keepGoing)
         {
            foreach (Playlist playList in loc.Playlists)
            {
               if (playList.Enabled)
               {
                  switch (playList.Behavior)
                  {
                     case PlaylistBehavior.BeforePlayer:
                        itemsBefore.AddRange(CloneItems(playList.ScheduledItems));
                        break;

                     case PlaylistBehavior.AfterPlayer:
                        itemsAfter.AddRange(CloneItems(playList.ScheduledItems));
                        break;

                     case PlaylistBehavior.EmptyPlayerOnly:
                        if (!playerHasItems)
                        {
                           itemsBefore.AddRange(CloneItems(playList.ScheduledItems));
                        }
                        break;

                     case PlaylistBehavior.OverridePlayer:
                        // Clears only the channel's own items; items that earlier playlists
                        // already put into itemsBefore or itemsAfter stay, and the overriding
                        // items go to the after list.
                        items.Clear();
                        itemsAfter.AddRange(CloneItems(playList.ScheduledItems));
                        break;

                     default:
                        throw new InvalidOperationException("Unknown playlist behavior: " + playList.Behavior);  // don't localize
                  }
               }
            }
            keepGoing = true;
         });

         // Orders the result as before items, then the remaining channel items, then after items;
         // e.g. own [P], a BeforePlayer location [B] and an OverridePlayer location [O] give [B,
         // O].
         assemblyPlaylist.ScheduledItems = itemsBefore.Concat(items).Concat(itemsAfter);

         return assemblyPlaylist;
      }


      /// <summary>
      /// Does the assembled playlist for this channel have scheduled items?
      /// </summary>
      public static bool AssembledPlaylistHasScheduledItems(Channel channel)
      {
         bool playerHasItems = channel.Playlist.ScheduledItems.Any();
         // Any enabled playlist may set hasScheduledItems again, but both loops stop as soon as it
         // is true, so it ends true if any visited playlist contributes items.
         bool hasScheduledItems = false, hasOverridePlayerPlaylist = false;

         channel.IterateParentLocations(delegate(Location loc, out bool keepGoing)
         {
            foreach (Playlist playList in loc.Playlists)
            {
               if (playList.Enabled)
               {
                  switch (playList.Behavior)
                  {
                     case PlaylistBehavior.BeforePlayer:
                     case PlaylistBehavior.AfterPlayer:
                        hasScheduledItems = playList.ScheduledItems.Any();
                        break;

                     case PlaylistBehavior.OverridePlayer:
                        hasScheduledItems = playList.ScheduledItems.Any();
                        // Recorded even when the overriding playlist is empty, because it still
                        // hides the channel's own items.
                        hasOverridePlayerPlaylist = true;
                        break;

                     case PlaylistBehavior.EmptyPlayerOnly:
                        if (! playerHasItems)
                        {
                           hasScheduledItems = playList.ScheduledItems.Any();
                        }
                        break;

                     default:
                        throw new InvalidOperationException("Unknown playlist behavior: " + playList.Behavior);  // don't localize
                  }
               }
               if (hasScheduledItems)
               {
                  break;
               }
            }
            keepGoing = ! hasScheduledItems;
         });

         if (! hasScheduledItems)
         {
            // When no location playlist contributes items, the channel's own items count only
            // without an override; e.g. own items plus an empty OverridePlayer playlist give
            // false, as Assemble would clear them.
            hasScheduledItems = (!hasOverridePlayerPlaylist) && playerHasItems;
         }
         return hasScheduledItems;
      }


      /// <summary>
      /// Wraps a format template in a new scheduled template under the given parent; a suggested
      /// recurrence is passed through CopyLevel before being added, and otherwise none is added.
      /// </summary>
      public static ScheduledFormatTemplate CreateScheduledTemplate(FormatTemplate template, ILevel parent)
      {
         var scheduled = new ScheduledFormatTemplate
                   {
                      Content = template,
                      Parent = parent,
                   };

         // layer in suggested recurrence, if any was suggested
         if (null != template.SuggestedRecurrence)
         {
            Recurrence recurrence = CopyLevel(template.SuggestedRecurrence);
            scheduled.AddRecurrence(recurrence);
         }

         return scheduled;
      }

      private static IEnumerable<ScheduledContent> CloneItems(IEnumerable<ScheduledContent> items)
      {
         // Counts the items first to size the list, which enumerates the source twice.
         var list = new List<ScheduledContent>(items.Count());

         foreach (ScheduledContent item in items)
         {
            list.Add((ScheduledContent)item.Clone());
         }

         return list;
      }

      private bool IsReaderIdMatch(string readerId, Content content)
      {
         return IsReaderIdMatch(readerId, content.BarCodes, content.IsBarCodeRegularExpression);
      }


      public static bool IsReaderIdMatch(string readerId, IEnumerable<string> barCodes, bool isRegularExpression)
      {
         // Plain mode is an exact, case-sensitive match against the barcode list. Regex mode
         // succeeds if any pattern matches anywhere in readerId, so an unanchored pattern such as
         // 12 also matches 0123.
         if (!isRegularExpression)
            return barCodes.Contains(readerId);

         return barCodes.Any(pattern => Regex.IsMatch(readerId, pattern));
      }

      /// <summary>
      /// Find the content(s) corresponding to the specified reader id.
      /// 
      /// Account for different place holding Content with barcodes.
      /// NOTE: Recursive and potentially expensive operation
      /// <para>Provides null if no such contents</para>
      /// </summary>
      /// <param name="readerId">The reader id to search for.</param>
      public virtual ReaderIdSearchResult FindContentsByReaderId(string readerId)
      {
         ReaderIdSearchResult result = null;

         // Only scheduled templates are searched; apps placed directly in the playlist are not.
         foreach (var schTemplate in ScheduledFormatTemplates) // scheduled templates are always containers for actual content
         {
            foreach (var schContent in schTemplate.ScheduledContents)
            {
               // A child of a template that is not a region throws InvalidCastException here.
               var schRegion = (ScheduledFormatTemplateRegion)schContent;
               schRegion.IterateScheduledContents(delegate(ScheduledContent schedContent, out bool keepGoing)
               {
                  keepGoing = true;
                  Content content = schedContent.Content;
                  if (content == null)
                  {
                     // Content-less items are logged and skipped without stopping the walk.
                     Logger.Warn("FindContentsByReaderId: Scheduled content \"" + schContent + "\" does not have an associated content item.");
                     return;
                  }
                  if (IsReaderIdMatch(readerId, content))
                  {
                     // The result is tied to the first template with a match. keepGoing false ends
                     // the walk in this region, but the template's other regions are still
                     // searched before the outer loop stops.
                     if (null == result)
                     {
                        result = new ReaderIdSearchResult(schTemplate);
                     }
                     result.Add(schRegion, schedContent);
                     keepGoing = false;
                  }
               });
            }
            if( result != null ) 
               break;
         }
         return result;
      }

      /// <summary>
      /// Determines whether this playlist contains the specified content.
      /// </summary>
      /// <param name="content">The content.</param>
      /// <returns>
      /// 	<c>true</c> if playlist contains the specified content; otherwise, <c>false</c>.
      /// </returns>
      public virtual bool ContainsContent(Content content)
      {
         bool result = false;

         IterateScheduledContent(delegate(ScheduledContent scheduledContent, out bool keepGoing)
         {
            // An item matches when its content id equals the content's id, or when a sign app
            // holds a reference to it; |= keeps a true result once set.
            result |= (scheduledContent.ContentUniqueId == content.UniqueId)
               || (scheduledContent is ScheduledSignApp && ((ScheduledSignApp)scheduledContent).HasContentReference(content.UniqueId));
                  
            keepGoing = ! result;
         });

         return result;
      }


      /// <summary>
      /// Provides all the unique ids for scheduled content items
      /// </summary>
      public virtual void ContentIdsForAllScheduledContents(ISet<Guid> foundIds)
      {
         // Adds to the caller's set, so ids gather across calls and duplicates collapse.
         IterateScheduledContent(delegate(ScheduledContent scheduledContent, out bool keepGoing)
         {
            foundIds.Add(scheduledContent.ContentUniqueId);
            keepGoing = true;
         });
      }


      /// <summary>
      /// Asks each top-level item to remove the given content from within itself; the top-level
      /// list is not changed here.
      /// </summary>
      public virtual void DeleteScheduledContent(ScheduledContent schedContent)
      {
         IEnumerable<ScheduledContent> scItems = ScheduledItems;
         if (scItems != null)
         {
            foreach (ScheduledContent schItem in scItems)
            {
               schItem.DeleteContent(schedContent);
            }
         }
      }


      public virtual void DeleteScheduledItem(ScheduledContent schItem)
      {
         Delete(schItem, _scheduledItems, "Scheduled items");
      }


      public virtual void DeleteScheduledItemForMove(ScheduledContent schItem)
      {
         DeleteForMove(schItem, _scheduledItems, "Scheduled items");
      }


      public virtual void DeleteSubscription(Subscription subscription)
      {
         Delete(subscription, _subscriptions, "Subscriptions");
      }


      [XmlArray("ScheduledItems")]
      public virtual ScheduledContent[] SerializableScheduledItems
      {
         get { return new List<ScheduledContent>(ScheduledItems).ToArray(); }
         set
         {
            // Clears before filling, unlike the format-template and subscription setters, which
            // append.
            _scheduledItems.Clear();
            DeserializeList(_scheduledItems, value);
         }
      }


      [XmlArray("ScheduledFormatTemplates")]
      public virtual ScheduledFormatTemplate[] SerializableScheduledFormatTemplates
      {
         get { return new List<ScheduledFormatTemplate>(ScheduledFormatTemplates).ToArray(); }
         set
         {
            // Fills only if the list is still empty, which avoids adding templates twice when both
            // arrays are present in the XML.
            if( ! _scheduledItems.Any() )
               DeserializeList<ScheduledContent>(_scheduledItems, value);
         }
      }


      private static void DeserializeList<T>(IList<T> targetList, T[] sourceItems)
      {
         if (null != sourceItems)
         {
            foreach (T item in sourceItems)
            {
               targetList.Add(item);
            }
         }
      }

      [XmlIgnore]
      public virtual SerializationFlags SerializationFlags
      {
         get
         {
            // The top location's flags win over the local field when one exists; the setter writes
            // to both.
            Location topLoc = FindTopLocation();

            SerializationFlags flags = _serializationFlags;
            if (null != topLoc)
            {
               flags = topLoc.SerializationFlags;
            }
            return flags;
         }
         set
         {
            _serializationFlags = value;
            Location topLoc = FindTopLocation();
            if (null != topLoc)
            {
               topLoc.SerializationFlags = value;
            }
         }
      }

      private Location FindTopLocation()
      {
         Location topLoc = null;
         // topLoc is overwritten at every step, so it ends as the root ancestor when the root is a
         // Location, and as null otherwise, even if a Location sits lower in the chain.
         for (ILevel parent = Parent; null != parent; parent = parent.Parent)
         {
            topLoc = parent as Location;
         }
         return topLoc;
      }


      [XmlIgnore]
      public virtual bool SerializableScheduledFormatTemplatesSpecified
      {
         // Bit tested and set or not
         get
         {
            // True only when neither NoScheduledFormats nor LoadWithApps is set, so with the
            // default LoadWithApps this array is not written.
            return (0 == (((int)SerializationFlags)&((int)SerializationFlags.NoScheduledFormats)))
                && (0 == (((int)SerializationFlags)& ((int)SerializationFlags.LoadWithApps)));
         }
      }

      [XmlIgnore]
      public virtual bool SerializableScheduledItemsSpecified
      {
         get
         {
            Location topLoc = FindTopLocation();
            SerializationFlags flags = SerializationFlags.LoadWithApps;
            if (null != topLoc)
            {
               flags = topLoc.SerializationFlags;
            }

            // True when FilterScheduledFormats is clear and either FilterScheduledApps or
            // LoadWithApps is set; without a top location the LoadWithApps default makes it true,
            // and the local _serializationFlags field is ignored.
            return (0 == (((int)flags) & ((int)SerializationFlags.FilterScheduledFormats)))
                && (
                     (0 != (((int)flags) & ((int)SerializationFlags.FilterScheduledApps)))
                  || (0 != (((int)flags) & ((int)SerializationFlags.LoadWithApps)))
                   );
         }
      }


      public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
      {
         // Updates the base references first, then each top-level scheduled item and subscription,
         // passing clearDirty on.
         base.UpdateReferences(data, clearDirty);

         foreach (var item in ScheduledItems)
         {
            item.UpdateReferences(data, clearDirty);
         }

         foreach (var subscription in Subscriptions)
         {
            subscription.UpdateReferences(data, clearDirty);
         }
      }


      /// <summary>
      /// Providing the Id, find the scheduled content within the playlist, else null
      /// </summary>
      /// <param name="id">The id</param>
      /// <returns>The scheduled content or null</returns>
      public virtual ScheduledContent FindScheduledContent(Guid id)
      {
         ScheduledContent result = null;
         IterateScheduledContent(delegate(ScheduledContent schedContent, out bool keepGoing)
         {
            // keepGoing becomes false only at a match, and IterateScheduledContent still goes on
            // through the remaining top-level items.
            if (schedContent.UniqueId == id)
            {
               result = schedContent;
               keepGoing = false;
            }
            else
            {
               keepGoing = true;
            }
         });
         return result;
      }


      /// <summary>
      /// Attempts to move the item in the list to the placeholder index
      /// </summary>
      /// <param name="index">The index, the placeholder position only</param>
      /// <param name="item">The item</param>
      /// <returns>Whether the ScheduledItem was moved</returns>
      public virtual bool MoveScheduledItem(int index, ScheduledContent item)
      {
         return Move(index, item, _scheduledItems, "Scheduled items");
      }


      /// <summary>
      /// Attempts to move the item in the list to the placeholder index
      /// </summary>
      /// <param name="index">The index, the placeholder position only</param>
      /// <param name="subscription">The subscription</param>
      /// <returns>Whether the Subscription was moved</returns>
      public virtual bool MoveSubscription(int index, Subscription subscription)
      {
         return Move(index, subscription, _subscriptions, "Subscriptions");
      }
      #endregion


      public override void Assign(object source)
      {
         if (this != source)
         {
            // When Cloning is set, the children pass through CloneEnumerable; otherwise the
            // source's child objects are handed to the setters as they are.
            base.Assign(source);

            var playlist = (Playlist)source;
            CompanyId = playlist.CompanyId;
            Behavior = playlist.Behavior;
            Enabled = playlist.Enabled;
            ScheduledItems = Cloning ? CloneEnumerable(playlist.ScheduledItems) : playlist.ScheduledItems;
            Subscriptions = Cloning ? CloneEnumerable(playlist.Subscriptions) : playlist.Subscriptions;
         }
      }


      protected override IList<ILevel> DependentPersistentItems
      {
         get
         {
            // The base items plus every top-level scheduled item and subscription; nested contents
            // are not added here.
            var items = new List<ILevel>(base.DependentPersistentItems);
            items.AddRange(ScheduledItems);
            items.AddRange(Subscriptions);
            return items;
         }
      }

      /// <summary>
      /// Scans the scheduled contents provided directly within this playlist.
      /// <para>When complete, the contents of all containers (region) have been scanned and presented.</para>
      /// <para>
      /// SEE ALSO:
      /// ScheduledFormatTemplate.ScanScheduledContents()
      /// ScheduledFormatTemplateRegion.ScanScheduledContents()
      /// 
      /// This operation can be quite expensive depending on the quantity of scheduled items. So the
      /// designer should be mindful to not overload the play list central itself.
      /// </para>
      /// </summary>
      private IEnumerable<ScheduledContent> ScanScheduledItems()
      {
         // A lazy iterator: nothing runs until it is enumerated, and each enumeration scans again.
         foreach (ScheduledContent sc in ScheduledItems)
         {
            yield return sc;

            foreach (ScheduledContent child in sc.DescendentScheduledContents)
            {
               yield return child;
            }
          }
      }

      [XmlIgnore]
      public virtual Guid? CompanyId
      {
         get
         {
            return _companyId;
         }
         set
         {
            _companyId = value;

            // propagate value to owned items
            foreach (ILevel child in Nodes)
            {
               ICompanyItem item = child as ICompanyItem;
               if (item != null)
               {
                  item.CompanyId = value;
               }
            }
         }
      }

   
      [XmlIgnore]
      public virtual bool IsCompanyItem
      {
         get { return true; }
         // Always true; assigned values are discarded.
         set { }
      }

      /// <summary>
      /// Holds the first scheduled template that had a match, with the region and content pairs
      /// matched inside it, in the order they were found.
      /// </summary>
      public class ReaderIdSearchResult
      {
         public readonly ScheduledFormatTemplate ScheduledTemplate;
         private readonly List<Tuple<ScheduledFormatTemplateRegion, ScheduledContent>> _regionAndContents =
            new List<Tuple<ScheduledFormatTemplateRegion, ScheduledContent>>();

         internal ReaderIdSearchResult(ScheduledFormatTemplate scheduledTemplate)
         {
            // A result always has a template; only FindContentsByReaderId creates one, right
            // before its first Add.
            if (null == scheduledTemplate)
               throw new ArgumentNullException("scheduledTemplate");
            ScheduledTemplate = scheduledTemplate;
         }


         public IEnumerable<Tuple<ScheduledFormatTemplateRegion, ScheduledContent>> RegionAndContents
         {
            get { return _regionAndContents; }
         }


         internal void Add(ScheduledFormatTemplateRegion region, ScheduledContent content)
         {
            _regionAndContents.Add(Tuple.Create(region, content));
         }
      }
   }
}
