/*
 * Shows the live data of one content feed as a grid, with one page per channel the feed plays on,
 * in a window that can be shown modally over a WinForms control. Window_Loaded picks the scheduled
 * occurrences and, when a feed is given, builds a location menu. UpdateFeedContexts turns each
 * occurrence into one or more FeedContext pages, and ShowItem displays the current page. Data
 * arrives asynchronously through FeedContext_DataChanged, is cached on its context and is redrawn
 * on the UI thread only for the page being shown. _lock guards rebuilding and disposing of
 * FeedContexts, and contexts are unsubscribed and disposed when replaced or when the window is
 * disposed.
 */
using ZalvaTro.Base;
using ContentManager.UI.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Signage.Assets;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ContentManager.UI.Wpf.Contents
{
	/// <summary>
	/// Interaction logic for ContentFeedView.xaml
	/// </summary>
	public partial class ContentFeedView : Window, IDisposable
	{
		public ContentFeedView()
		{
			InitializeComponent();
		}

		~ContentFeedView()
		{
			Dispose(false);
		}

		/// <summary>
		/// Set once under _lock by Dispose and checked by the data handlers, so callbacks arriving
		/// after disposal do nothing.
		/// </summary>
		private bool _isDisposed = false;
		/// <summary>
		/// C# lock is reentrant, so the nested locks taken on the same thread in UpdateFeedContexts
		/// and DisposeFeedContexts do not block.
		/// </summary>
		private readonly object _lock = new();

		public IDataProviderService DataHelper { get; set; }
		/// <summary>
		/// Callers set either ContentFeed (feed-wide view with a location menu) or
		/// ScheduledContents (the first occurrence then supplies the feed) before the window loads.
		/// </summary>
		public ContentFeedContent ContentFeed { get; set; }
		public IList<ScheduledContent> ScheduledContents { get; set; }
		/// <summary>
		/// One entry per page; PageIndex is the zero-based page into it, kept in range by the Back
		/// and Next handlers.
		/// </summary>
		private IList<FeedContext> FeedContexts { get; set; }
		private int PageIndex { get; set; }

		/// <summary>
		/// Shows this window with the specified modal owner.
		/// </summary>
		/// <remarks>
		/// Popup windows (such as dialog-boxes) will be modal to the parent control's window.
		/// </remarks>
		public bool? ShowFromWinForms(System.Windows.Forms.Control control)
		{
			return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
		}

		private void ShowItem()
		{
			FeedContext feedContext = FeedContexts[PageIndex];
			ScheduledContent schContent = feedContext.ScheduledContent;
			ScheduledFormatTemplateRegion schRegion = schContent.FindParentRegion();
			ScheduledFormatTemplate schTemplate = schRegion.FindParentTemplate();
			Channel channel = feedContext.PlayerContext.Channel;

			ChannelName.Text = channel.Name;
			TemplateName.Text = schTemplate.Template.Name;
			RegionName.Text = schRegion.Region.Name;
			ContentName.Text = schContent.Name;
			// Items stays null until the first data arrives, so the first visit starts an async
			// retrieval whose result lands in FeedContext_DataChanged, and later visits reuse the
			// cached Items; after an error Items is set back to null, so revisiting that page
			// retrieves again.
			if(feedContext.Items == null)
			{
				MessageRow.Text = "Retrieving data.";
				feedContext.Assets.RetrieveDataAsync(null, null);
			}
			else
				PopulateGrid(feedContext);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			string header;

			// Without a feed, the first occurrence supplies the feed and header and the location
			// menu is hidden, so every given occurrence is shown.
			if(ContentFeed == null)
			{
				header = ScheduledContents[0].Content.Name;
				ContentFeed = (ContentFeedContent)ScheduledContents[0].Content;
				LocationMenu.Visibility = LocationMenuPointer.Visibility = Visibility.Collapsed;
			}
			else
			{
				ScheduledContents = new List<ScheduledContent>(DataHelper.FindScheduledOccurrences(ContentFeed));
				header = ContentFeed.Name;
				HashSet<Location> set = new();

				// The set collects every ancestor Location of each occurrence, walking upward
				// until the user lacks view rights on a level (administrators pass every level) or
				// the top is reached.
				foreach(ScheduledContent schItem in ScheduledContents)
				{
					for(Location loc = schItem.FindFirstAncestor<Location>(); loc != null && (DataHelper.IsAdministrator || ContentManager.DataModel.Security.PermissionsManager.CanViewLevel(DataHelper.User, loc, DataHelper)); loc = loc.ParentLocation)
					{
						set.Add(loc);
					}
				}
			
				// The returned company item becomes the initially selected location, while
				// ScheduledContents still holds every occurrence found above.
				MenuItem curItem = AddMenuItem(DataHelper.Company, LocationMenu, set);

				// Set Location title to match top level in the list.

				((Image)LocationMenu.Icon).Source = ((Image)curItem.Icon).Source;
				LocationMenu.Header = curItem.Header;
				LocationMenu.Tag = curItem.Tag;
			}

			Title = $"View {header}";

			UpdateFeedContexts();
		}

		/// <summary>
		/// Adds an entry with a 16-pixel network or location icon, then recurses into sublocations
		/// that are in locationSet. Sublocations go into the same parentMenu, not under the new
		/// item, so the menu is a flat depth-first list, e.g. Company, Region A, Store A1, Region
		/// B. A location is visited only through a parent that was added.
		/// </summary>
		private MenuItem AddMenuItem(Location location, MenuItem parentMenu, HashSet<Location> locationSet)
		{
			MenuItem item = new() { Tag = location };
			Image image = new() { Width = 16 };
			BitmapImage source = new();
			source.BeginInit();
			string resourceName = location is Company ? "cm-ico-16x16-network.png" : "cm-ico-16x16-location.png";
			source.UriSource = new Uri("pack://application:,,,/ContentManager.UI.Wpf;component/Resources/" + resourceName);
			source.EndInit();
			image.Source = source;
			item.Icon = image;
			item.Header = location.Name;
			parentMenu.Items.Add(item);

			foreach(Location sublocation in location.Locations)
			{
				if(locationSet.Contains(sublocation))
					AddMenuItem(sublocation, parentMenu, locationSet);
			}

			item.Click += new RoutedEventHandler(MenuItem_Click);

			return item;
		}

		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			Location location = (Location)menuItem.Tag;

			// Reselecting the current location does nothing; otherwise the header mirrors the
			// chosen item and the pages are rebuilt.
			if(location == LocationMenu.Tag)
				return;

			// Change selected location.

			((Image)LocationMenu.Icon).Source = ((Image)menuItem.Icon).Source;
			LocationMenu.Header = menuItem.Header;
			LocationMenu.Tag = menuItem.Tag;

			List<ScheduledContent> schItems = new();
			// Collects every scheduled occurrence of this feed anywhere below the chosen location,
			// matched by unique id.
			location.IterateLevels(delegate(ILevel level, out bool keepGoing)
			{
				if(level is ScheduledContent schContent)
				{
					if(schContent.ContentUniqueId == ContentFeed.UniqueId)
						schItems.Add(schContent);
				}
				keepGoing = true;
			});

			ScheduledContents = schItems;

			UpdateFeedContexts();
		}

		private void UpdateFeedContexts()
		{
			lock (_lock)
			{
				// Old contexts are unsubscribed and disposed first so their callbacks stop
				// reaching this window.
				DisposeFeedContexts();

				FeedContexts = new List<FeedContext>();

				foreach(ScheduledContent schContent in ScheduledContents)
				{
					Channel channel = schContent.FindParentChannel();

					// An occurrence without a parent channel sits in a playlist; it gets one page
					// for every Channel found under the playlist's nearest Location, so one
					// occurrence can yield several pages.
					if(channel == null) // searching content channel
					{
						Playlist occurrence = schContent.FindParentPlaylist();
						Location location = occurrence.FindFirstAncestor<Location>();

						location.IterateLevels(delegate(ILevel level, out bool keepGoing)
						{
							if(level is Channel schannel)
							{
								FeedContext feedContext = new FeedContext(new Machine(schannel), schContent, DataHelper);
								lock(_lock)
								{
									FeedContexts.Add(feedContext);
								}
							}
							keepGoing = true;
						});
					}
					else
					{
						FeedContext feedContext = new FeedContext(new Machine(channel), schContent, DataHelper);
						FeedContexts.Add(feedContext);
					}
				}

				// With no pages, CheckState hides the navigation and no item is shown; otherwise
				// every context is subscribed before page 0 is shown, so the result of its first
				// retrieval is caught.
				if(FeedContexts.Count == 0)
				{
					MessageRow.Text = "This item has not been scheduled anywhere.";
					CheckState();
				}
				else
				{
					foreach(FeedContext context in FeedContexts)
					{
						context.DataChanged += new EventHandler<DataChangedArgs>(FeedContext_DataChanged);
					}
					PageIndex = 0;
					CheckState();
					ShowItem();
				}
			}
		}

		/// <summary>
		/// The received data is cached on the context for later visits, but the display is updated
		/// only when the sender is the page currently shown.
		/// </summary>
		private void FeedContext_DataChanged(object sender, DataChangedArgs e)
		{
			if(_isDisposed)
				return;

			FeedContext context = (FeedContext)sender;
			context.Items = e.Items;
			if(FeedContexts.IndexOf(context) == PageIndex)
				HandlePageDataChanged((FeedContext)sender, e);
		}

		private void HandlePageDataChanged(FeedContext feedContext, DataChangedArgs e)
		{
			if(_isDisposed)
				return;

			// Re-posts itself on the UI thread when called from another thread, then returns.
			if(!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action<FeedContext, DataChangedArgs>(HandlePageDataChanged), feedContext, e);
				return;
			}

			MessageRow.Text = string.Empty;

			if(e.Exception != null)
				MessageRow.Text = $"An error occurred: {e.Exception.Message}";
			else if(e.Items == null || !e.Items.Any())
				MessageRow.Text = string.Format("The feed is empty. Possibly due to filters or joins.");
			else
				PopulateGrid(feedContext);
		}

		/// <summary>
		/// Builds one Record per event with a Field per field name, each value localised through
		/// the page's player context.
		/// </summary>
		private void PopulateGrid(FeedContext feedContext)
		{
			ObservableCollection<Record> records = new();

			foreach(var item in feedContext.Items)
			{
				Field[] fields = new Field[item.FieldNames.Count];
				int i = 0;

				foreach(var fieldName in item.FieldNames)
				{
					fields[i++] = new Field(fieldName, ZalvaTro.Download.LiveData.EventUtil.ValueI18n(item, fieldName, feedContext.PlayerContext));
				}
				
				records.Add(new Record(fields));
			}

			// With no events, the columns are cleared and the empty collection is bound, so the
			// grid shows nothing.
			if(records.Count == 0)
			{
				ItemsGrid.Columns.Clear();
				ItemsGrid.ItemsSource = records;
				return;
			}

			// Columns come only from the first record and bind by position: if it has Title and
			// Price, the columns bind Fields[0].Value and Fields[1].Value, so later records are
			// shown by field order, not by name.
			var headerFields = records.First().Fields.Select((record, index) => new {Name = record.Name, Index = index}).ToArray();

			ItemsGrid.Columns.Clear();
			
			foreach(var header in headerFields)
			{
				Binding fieldName = new Binding($"Fields[{header.Index}].Value");
				
				ItemsGrid.Columns.Add(
					new DataGridTextColumn {
						Header = header.Name,
						Binding = fieldName
					}
				);
			}

			ItemsGrid.ItemsSource = records;
		}

		private void CheckState()
		{
			int count = FeedContexts.Count;

			// The indicator is one-based: with 3 pages and PageIndex 2 it reads 3 of 3 and Next is
			// disabled; navigation is hidden for zero or one page.
			PageIndicatorCurrent.Text = (PageIndex+1).ToString();
			PageIndicatorTotal.Text = count.ToString();

			PageIndicator.Visibility = BackButton.Visibility = NextButton.Visibility = count <= 1 ? Visibility.Hidden : Visibility.Visible;
			BackButton.IsEnabled = (PageIndex > 0);
			NextButton.IsEnabled = (PageIndex < FeedContexts.Count-1);
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void BackButton_Click(object sender, RoutedEventArgs e)
		{
			// Clamped, so a click on the first page only redraws it.
			if(PageIndex > 0)
				--PageIndex;
			CheckState();
			ShowItem();
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			if(PageIndex < FeedContexts.Count-1)
				++PageIndex;
			CheckState();
			ShowItem();
		}

		private void ExportButton_Click(object sender, RoutedEventArgs e)
		{
			string filePath;
			var result = ExportToCsvUtils.ShowSaveFileDialog("Export Content Feed", "ContentFeed", out filePath);
			if(result == true)
			{
				// Exports all current pages, not only the visible one, to the chosen path in a
				// modal dialog owned by this window.
				new ExportContentFeedDialog(FeedContexts, filePath) { Owner = this }.ShowDialog();
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// The flag is tested and set under _lock, so only the first call to Dispose or the
			// finalizer goes on to DisposeFeedContexts.
			lock(_lock)
			{
				if(_isDisposed)
					return;
				_isDisposed = true;
			}

			DisposeFeedContexts();	
		}

		private void DisposeFeedContexts()
		{
			lock (_lock)
			{
				if(FeedContexts != null)
					foreach(FeedContext feedContext in FeedContexts)
					{
						// Removing a newly created delegate works because delegates compare equal
						// by target and method.
						feedContext.DataChanged -= new EventHandler<DataChangedArgs>(FeedContext_DataChanged);
						feedContext.Dispose();
					}
			}
		}

		// Inner types.

		public class Field
		{
			/// <summary>
			/// Immutable name and value pair; the grid columns bind to Value.
			/// </summary>
			public Field(string name, object value)
			{
				Name = name;
				Value = value;
			}

			public string Name { get; private set; }
			public object Value { get; private set; }
		}

		public class Record
		{
			readonly ObservableCollection<Field> fields = new ObservableCollection<Field>();

			/// <summary>
			/// Copies the fields in order, and that order is what the column bindings in
			/// PopulateGrid index into.
			/// </summary>
			public Record(params Field[] fields)
			{
				foreach(var field in fields)
					Fields.Add(field);
			}

			public ObservableCollection<Field> Fields => fields;
		}
	}
}
