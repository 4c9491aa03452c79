/*
 * Shows content-feed data in a paged window, one page for each channel the feed's content is
 * scheduled or previewed on. Window_Loaded fills ScheduledContents. If ContentFeed is set, it
 * looks up the feed's occurrences and builds a location menu from the levels the user may view;
 * otherwise it uses the list the caller supplied. UpdateFeedContexts then turns the occurrences
 * into FeedContext pages and shows the first one. Each page fetches its rows asynchronously and
 * raises DataChanged, which caches the rows and redraws the grid only for the current page. _lock
 * guards rebuilding and disposing the page list, and _isDisposed stops callbacks that arrive late.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ZalvaTro.Download.LiveData;
using ZalvaTro.UtilWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ContentManager.UI.Utilities;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace ContentManager.UI.Contents
{
   public partial class ContentFeedView : Window, IDisposable
   {
      /// <summary>
      /// Immutable name/value pair for one grid cell; columns bind to Value by the field's position
      /// within its Record.
      /// </summary>
      public class Field
      {
         public Field(string name, object value)
         {
            Name = name;
            Value = value;
         }

         public string Name { get; private set; }
         public object Value { get; private set; }
      }

      /// <summary>
      /// One grid row; columns address its cells as Fields[n].Value, so cells line up with headers
      /// only when every record lists its fields in the same order as the first record.
      /// </summary>
      public class Record
      {
         readonly ObservableCollection<Field> fields = new ObservableCollection<Field>();

         public Record(params Field[] fields)
         {
            foreach (var field in fields) Fields.Add(field);
         }

         public ObservableCollection<Field> Fields
         {
            get { return fields; }
         }
      }

      /// <summary>
      /// Set once, under _lock, by Dispose; data callbacks check it so that results arriving after
      /// disposal are ignored.
      /// </summary>
      bool _isDisposed;
      /// <summary>
      /// Serialises rebuilding the page list with disposing it.
      /// </summary>
      readonly object _lock = new object();

      public ContentFeedView()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Finalizer path; it reaches the same one-time disposal as Dispose.
      /// </summary>
      ~ContentFeedView()
      {
         Dispose(false);
      }

      /// <summary>
      /// Must be set before the window loads; Window_Loaded uses it for lookups and permissions,
      /// and each FeedContext is given it for data retrieval.
      /// </summary>
      public IDataProviderService DataHelper { get; set; }

      /// <summary>
      /// If this view is configured to show results from one machine, set this property.
      /// </summary>
      public ContentFeedContent ContentFeed { get; set; }

      /// <summary>
      /// If using results from multiple machines, set this property.
      /// </summary>
      public IList<ScheduledContent> ScheduledContents { get; set; }

      /// <summary>
      /// One entry per page, rebuilt by UpdateFeedContexts and indexed by PageIndex.
      /// </summary>
      IList<FeedContext> FeedContexts { get; set; }
      /// <summary>
      /// Zero-based current page; the Back and Next handlers keep it between 0 and
      /// FeedContexts.Count - 1.
      /// </summary>
      int PageIndex { get; set; }

      #region Utils
      /// <summary>
      /// Shows this WPF window modally with a Windows Forms control as its owner and returns the
      /// dialog result.
      /// </summary>
      public bool? ShowFromWinForms(System.Windows.Forms.Control control)
      {
         return Presentation.ShowDialogFromWinForms(this, control);
      }
      #endregion Utils

      #region UI Methods
      /// <summary>
      /// Fills the page header by walking from the scheduled content up to its region, template and
      /// channel. It then starts an asynchronous fetch on the first visit or redraws cached items.
      /// Expects FeedContexts to be non-empty and PageIndex to be in range.
      /// </summary>
      void ShowItem()
      {
         FeedContext selectedFeedContext = FeedContexts[PageIndex];
         ScheduledContent scheduledContent = selectedFeedContext.ScheduledContent;
         ScheduledFormatTemplateRegion scheduledRegion = scheduledContent.FindParentRegion();
         ScheduledFormatTemplate scheduledTemplate = scheduledRegion.FindParentTemplate();
         Channel channel = selectedFeedContext.PlayerContext.Channel;

         ChannelName.Text = channel.Name;
         TemplateName.Text = scheduledTemplate.Template.Name;
         RegionName.Text = scheduledRegion.Region.Name;
         ContentName.Text = scheduledContent.Name;

         // Retrieve feed data.
         if (selectedFeedContext.Items == null)
         {
            MessageRow.Text = "Retrieving data.";
            // The previous page's rows and columns are cleared so they do not stay on screen under
            // this page while it loads, or after it turns out empty or errored.
            ItemsGrid.Columns.Clear();
            ItemsGrid.ItemsSource = null;
            // The result comes back through DataChanged, which stores it in Items so that later
            // visits to this page skip the fetch.
            selectedFeedContext.Assets.RetrieveDataAsync(null, null);
         }

         // Show existing data.
         else
         {
            PopulateGrid(selectedFeedContext);
         }
      }

      void Window_Loaded(object sender, RoutedEventArgs e)
      {
         // 1 machine or N machines?
         string title;
         if (ContentFeed != null)
         {
            // Single-feed mode: every place this feed is scheduled becomes one occurrence.
            ScheduledContents = new List<ScheduledContent>(DataHelper.FindScheduledOccurrences(ContentFeed));
            title = ContentFeed.Name;

            #region Populate Location Menu
            // Get the locations (possibly up the hierarchy from the content).
            var locations = new HashSet<Location>();
            foreach (var item in ScheduledContents)
            {
               // Walks upward from the item's nearest location, adding each ancestor until the
               // root. For a non-administrator the walk stops at the first level the user cannot
               // view, so locations above that level are not added either.
               for (var location = item.FindFirstAncestor<Location>(); 
                  location != null && (DataHelper.IsAdministrator || PermissionsManager.CanViewLevel(DataHelper.User, location, DataHelper)); 
                  location = location.ParentLocation)
               {
                  locations.Add(location);
               }
            }

            // Build menu from root.
            var companyMenu = AddMenuItem(DataHelper.Company, LocationMenu, locations);
            ((Image)LocationMenu.Icon).Source = ((Image)companyMenu.Icon).Source;
            // The company item is copied onto LocationMenu so the top menu starts with the whole
            // company selected; Tag holds the selected location and is compared in MenuItem_Click.
            LocationMenu.Header = companyMenu.Header;
            LocationMenu.Tag = companyMenu.Tag;
            #endregion Populate Location Menu
         }
         else
         {
            // Multi-feed mode: the caller's list must hold at least one entry, and its first
            // content is taken as the feed; the cast throws if that content is not a
            // ContentFeedContent.
            title = ScheduledContents[0].Content.Name;
            ContentFeed = (ContentFeedContent) ScheduledContents[0].Content;

            // Location filtering is offered only in single-feed mode.
            LocationMenu.Visibility = LocationMenuPointer.Visibility = Visibility.Collapsed;
         }

         Title = string.Format("View {0}", title);
         UpdateFeedContexts();
      }

      /// <summary>
      /// Creates a menu item for location, with an icon chosen by whether it is the company, and
      /// adds it to parentMenu. Each child found in locationSet is then added, depth-first, to the
      /// same parentMenu. Returns the item created for location.
      /// </summary>
      MenuItem AddMenuItem(Location location, MenuItem parentMenu, HashSet<Location> locationSet)
      {
         var myMenu = new MenuItem()
         {
            Tag = location,
         };
         
         // Create image.
         var image = new Image() { Width = 16 };
         var imageSource = new BitmapImage();
         imageSource.BeginInit();
         string locationImagePath = location is Company ? "cm-ico-16x16-network.png" : "cm-ico-16x16-location.png";
         imageSource.UriSource = new Uri("pack://application:,,,/ContentManager.UI;component/Resources/" + locationImagePath);
         imageSource.EndInit();
         image.Source = imageSource;
         myMenu.Icon = image;

         // Set header.
         myMenu.Header = location.Name;

         // Attach myself to parent.
         parentMenu.Items.Add(myMenu);

         // Repeat for all locations.
         foreach (var item in location.Locations)
         {
            // Only children collected in Window_Loaded get entries; a child outside the set also
            // cuts off all of its descendants.
            if (locationSet.Contains(item))
            {
               AddMenuItem(item, parentMenu, locationSet);
            }
         }

         // Reassign event handler.
         myMenu.Click += MenuItem_Click;

         return myMenu;
      }
   
      /// <summary>
      /// Makes the clicked location current, gathers every scheduled occurrence of this feed
      /// beneath it, and rebuilds the pages from those occurrences.
      /// </summary>
      void MenuItem_Click(object sender, RoutedEventArgs e)
      {
         var menuItem = (MenuItem) sender;
         var location = (Location) menuItem.Tag;

         // Reference comparison: choosing the already selected location does nothing, which avoids
         // a rebuild and refetch.
         if (location == LocationMenu.Tag) return;

         // Modify main menu item.
         ((Image) LocationMenu.Icon).Source = ((Image) menuItem.Icon).Source;
         LocationMenu.Header = menuItem.Header;
         LocationMenu.Tag = menuItem.Tag;

         // Find channels beneath selected location and add them to the list of feed contexts.
         var schItems = new List<ScheduledContent>();
         // keepGoing is always true, so the whole subtree under the location is scanned.
         location.IterateLevels((ILevel level, out bool keepGoing) =>
         {
            // If level is a scheduled content item, attach content to items.
            if (level is ScheduledContent schItem && schItem.ContentUniqueId == ContentFeed.UniqueId)
            {
               schItems.Add(schItem);
            }

            keepGoing = true;
         });

         // May become empty, in which case UpdateFeedContexts shows the not-scheduled message.
         ScheduledContents = schItems;

         UpdateFeedContexts();
      }

      /// <summary>
      /// Disposes the current pages and builds new ones from ScheduledContents. An occurrence under
      /// a channel gives one page. An occurrence with no channel gives a preview page for each
      /// channel beneath the nearest location above its playlist. Example: unassigned content whose
      /// playlist sits in a location with three channels gives three pages.
      /// </summary>
      void UpdateFeedContexts()
      {
         lock (_lock)
         {
            // Old contexts are unsubscribed and disposed first, so their pending fetches no longer
            // reach this window.
            DisposeFeedContexts();
            FeedContexts = new List<FeedContext>();

            // Get contexts.
            foreach (var schContent in ScheduledContents)
            {
               var channel= schContent.FindParentChannel();
               if (channel == null)
               {
                  // This composition has not been assigned to any channels.
                  // Add preview feed contexts.
                  schContent.FindParentPlaylist().FindFirstAncestor<Location>().IterateLevels((ILevel level, out bool keepGoing) =>
                  {
                     if (level is Channel levelChannel)
                     {
                        var context = new FeedContext(new Machine(levelChannel), schContent, DataHelper);
                        lock (_lock)
                        {
                           FeedContexts.Add(context);
                        }
                     }

                     keepGoing = true;
                  });
               }
               else
               {
                  var context = new FeedContext(new Machine(channel), schContent, DataHelper);
                  FeedContexts.Add(context);
               }
            }

            // No items this channel.
            if (FeedContexts.Count == 0)
            {
               // ShowItem is skipped here because it would index an empty list; CheckState still
               // resets the indicator and hides navigation.
               MessageRow.Text = "This item has not been scheduled anywhere.";
               CheckState();
               return;
            }

            // Attach events.
            foreach (var feedContext in FeedContexts) feedContext.DataChanged += FeedContext_DataChanged;

            // Every rebuild returns to the first page.
            PageIndex = 0;

            CheckState();
            ShowItem();
         }
      }
      #endregion UI Methods
      #region Feed Context Events
      /// <summary>
      /// May run off the UI thread. Items are cached on the context even when it is not the current
      /// page, so a later visit to that page can reuse them.
      /// </summary>
      void FeedContext_DataChanged(object sender, DataChangedArgs e)
      {
         if (_isDisposed) return;

         // Set data.
         var feedContext = (FeedContext)sender;
         feedContext.Items = e.Items;

         // Update UI if this is our page.
         if (FeedContexts.IndexOf(feedContext) == PageIndex)
         {
            HandlePageDataChanged((FeedContext)sender, e);
         }
      }

      /// <summary>
      /// Re-posts itself to the UI thread when called from another thread, then shows an error
      /// message, an empty-feed message, or the grid.
      /// </summary>
      void HandlePageDataChanged(FeedContext feedContext, DataChangedArgs e)
      {
         // Checked again because a queued call can run after the window has been disposed.
         if (_isDisposed) return;

         if (!Dispatcher.CheckAccess())
         {
            Dispatcher.BeginInvoke(new Action<FeedContext, DataChangedArgs>(HandlePageDataChanged), feedContext, e);
            return;
         }

         MessageRow.Text = string.Empty;

         // Error?
         if (e.Exception != null)
         {
            MessageRow.Text = string.Format("An error occurred: {0}", e.Exception.Message);
            return;
         }

         // No Items?
         if (e.Items == null || !e.Items.Any())
         {
            MessageRow.Text = string.Format("The feed is empty. Possibly due to filters or joins.");
            return;
         }

         // Show data.
         PopulateGrid(feedContext);
      }

      /// <summary>
      /// Column headers come from the first record, so an empty Items list leaves the grid with no
      /// columns and no rows.
      /// </summary>
      void PopulateGrid(FeedContext feedContext)
      {
         // Populate rows.
         var collection = new ObservableCollection<Record>();
         
         // Each event becomes one Record whose fields follow that event's own FieldNames order.
         foreach (var item in feedContext.Items)
         {
            // Get field values.
            var fields = new Field[item.FieldNames.Count];
            int i = 0;
            foreach (var fieldName in item.FieldNames)
            {
               fields[i++] = new Field(fieldName, EventUtil.ValueI18n(item, fieldName, feedContext.PlayerContext));
            }

            // Append record.
            collection.Add(new Record(fields));
         }

         // Add columns.
         var headers = collection.Take(1).SelectMany(record => record.Fields).Select((record, index) => new { record.Name, Index = index }).ToArray();
         // Headers come from the first record's field names, paired with their positions.
         ItemsGrid.Columns.Clear();
         foreach (var header in headers)
         {
            // Columns match cells by position, not name. Example: fields Title and Date give
            // columns bound to Fields[0].Value and Fields[1].Value.
            var binding = new Binding(string.Format("Fields[{0}].Value", header.Index));
            var textColumn = new DataGridTextColumn
            {
               Header = header.Name,
               Binding = binding
            };
            ItemsGrid.Columns.Add(textColumn);
         }

         // Set items grid.
         ItemsGrid.ItemsSource = collection;
      }
      #endregion Feed Context Events

      #region UI State
      /// <summary>
      /// Syncs the page indicator and the navigation buttons with PageIndex and the page count;
      /// with zero or one page they are hidden. Example: page index 1 of 3 shows 2/3 with both
      /// buttons enabled.
      /// </summary>
      void CheckState()
      {
         int count = FeedContexts.Count;

         // Update indicator.
         PageIndicatorCurrent.Text = (PageIndex + 1).ToString();
         PageIndicatorTotal.Text = count.ToString();

         // Update visibility.
         PageIndicator.Visibility = BackButton.Visibility = NextButton.Visibility = count <= 1 ? Visibility.Hidden : Visibility.Visible;

         // Update enabled-ness.
         BackButton.IsEnabled = PageIndex > 0;
         NextButton.IsEnabled = PageIndex < FeedContexts.Count - 1;
      }

      void OkButton_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      void BackButton_Click(object sender, RoutedEventArgs e)
      {
         // The bounds check keeps PageIndex in range; on the first page the click only redraws the
         // current page.
         if (PageIndex > 0)
         {
            PageIndex--;
         }

         CheckState();
         ShowItem();
      }

      void NextButton_Click(object sender, RoutedEventArgs e)
      {
         if (PageIndex < FeedContexts.Count - 1)
         {
            PageIndex++;
         }

         CheckState();
         ShowItem();
      }

      /// <summary>
      /// Asks for a target path, then passes every page to a modal export dialog that writes the
      /// file.
      /// </summary>
      void ExportButton_Click(object sender, RoutedEventArgs e)
      {
         // Prompt for file name and location.
         string saveFilePath;
         bool? result = ExportToCsvUtils.ShowSaveFileDialog("Export Content Feed", "ContentFeed", out saveFilePath);
         if (result == true)
         {
            // Export using dialog.
            string exportFilePath = saveFilePath;
            var dlg = new ExportContentFeedDialog(FeedContexts, exportFilePath) { Owner = this };
            dlg.ShowDialog();
         }
      }
      #endregion UI State

      #region On Dispose
      /// <summary>
      /// Public disposal; the finalizer takes the same path with disposing false, and both reach
      /// DisposeFeedContexts.
      /// </summary>
      public void Dispose()
      {

         Dispose(true);
      }

      void Dispose(bool disposing)
      {
         lock (_lock)
         {
            // The flag is set under the lock, so a second call from either path returns early.
            if (_isDisposed) return;
            _isDisposed = true;
         }

         DisposeFeedContexts();
      }

      /// <summary>
      /// Unsubscribes each context before disposing it, so no DataChanged callback reaches this
      /// window afterwards. Does nothing while FeedContexts is still null, as before the window has
      /// loaded.
      /// </summary>
      void DisposeFeedContexts()
      {
         lock (_lock)
         {
            if (FeedContexts != null)
            {
               foreach (var feedContext in FeedContexts)
               {
                  feedContext.DataChanged -= FeedContext_DataChanged;
                  feedContext.Dispose();
               }
            }
         }
      }
      #endregion On Dispose
   }
}
