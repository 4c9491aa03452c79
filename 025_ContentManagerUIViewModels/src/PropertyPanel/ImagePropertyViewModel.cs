/*
 * Shows a DynamicUrl property as a label, a short name and a long name, and prepares the URL
 * browse view model that a picker dialog uses. UpdateView reads the label from the property's spec
 * and the names from the current URL. ChangeUrl stores a URL chosen elsewhere, pushes it to the
 * source and refreshes the names.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.DynamicUrls;
using ZalvaTro.Base;
using ZalvaTro.Download;
using System;
using System.Linq;

namespace ContentManager.UI.ViewModels.PropertyPanel
	{

	/// <summary>
    /// Image picker dialogs are not in this view model---this only supports the in dialo view
    /// </summary>
    public class ImagePropertyViewModel : BasePropertyViewModel
    {
		private readonly string _zalvatroCloudServerUrl;
        private readonly IContentCreator _contentCreator;

        /// <summary>
        /// The two selection flags are set together by both setters, so they are always opposite
        /// after either setter runs.
        /// </summary>
        private bool _noSelection = true;

        private bool _hasSelection;
        private string _shortName;
        private string _longName;
        private string _label;
        
        #region Constructors

        /// <summary>
        /// contentCreator is required, while the server URL is stored as given.
        /// </summary>
        public ImagePropertyViewModel(string zalvatroCloudServerUrl, IContentCreator contentCreator)
	    {
			_contentCreator = contentCreator ?? throw new ArgumentNullException(nameof(contentCreator));
			_zalvatroCloudServerUrl = zalvatroCloudServerUrl;
	    }

		protected ImagePropertyViewModel()
	    {}
        #endregion
        protected override IPropertyAggregator CreateNewAggregator()
        {
            return null;
        }

        #region Actions

        public bool NoSelection {
            get {
                return _noSelection;
            }
            set {
                SetProperty(ref _noSelection, value);
                SetProperty(ref _hasSelection, !value);
            }
        }

        public bool HasSelection {
            get {
                return _hasSelection;
            }
            set {
                SetProperty(ref _hasSelection, value);
                SetProperty(ref _noSelection, !value);
            }
        }

        public string ShortName {
            get {
                return _shortName;
            }
            set {
               SetProperty(ref _shortName, value);
            }
        }

        public string LongName {
            get {
                return _longName;
            }
            set {
                SetProperty(ref _longName, value);
            }
        }

        public string Label {
            get {
                return _label;
            }
            set {
                
                SetProperty(ref _label, value);
				
            }
        }
        #endregion

        protected override void UpdateView()
        {
	        
	        // A missing spec or an empty description gives a label of eight spaces.
	        ContentManager.UI.Shared.ComponentModel.PropertySpec spec = PropertySpec?.PropertySpecByName(PropertyName);
	        string s = spec?.Description;
	        if (string.IsNullOrEmpty(s))
	        {
		        s = "        ";
	        }
	        Label = s;
	        UpdateViewWithUrl(PropertyObject as DynamicUrl);
            base.UpdateView();
        }

		public virtual UrlBrowseViewModel GetViewModelForDialog()
		{
            
            ContentManager.UI.Shared.ComponentModel.PropertySpec spec = PropertySpec?.PropertySpecByName(PropertyName);
            // With no spec there are no dialog settings to read, so no dialog model is returned.
            if (spec == null)
            {
	            return null;
            }

            #region Extract Custom Image Dialog Arguments

            System.Collections.Generic.IEnumerable<Type> contentTypes = null;
            string caption = null;

            // If several DynamicUrlPropertiesAttribute entries are present, the last one wins.
            foreach (Attribute attr in spec.Attributes)
            {
	            if (attr is DynamicUrlPropertiesAttribute dup)
	            {
		            contentTypes = dup.ContentTypes;
		            caption = dup.EditorCaption;

				}
			}
            #endregion
            UrlBrowseViewModel vm = new UrlBrowseViewModel(Context, contentTypes, _zalvatroCloudServerUrl, _contentCreator);
            if (!string.IsNullOrWhiteSpace(caption))
            {
	            vm.DialogCaption = caption;
	        }

	        // Extensions come from the first content type only, or from null when there are no
	        // types.
	        vm.ValidExtensions = ContentDescriptor.ValidFileExtensions(contentTypes?.FirstOrDefault());
            vm.SetDynamicUrl(PropertyObject as DynamicUrl);
            return vm;
		}

        /// <summary>
        /// The URL is pushed to the source before the names are refreshed. A null URL clears the
        /// names and marks no selection.
        /// </summary>
        public virtual void ChangeUrl(DynamicUrl newUrl)
        {
			PropertyObject = newUrl;
	        PushToSource();
	        UpdateViewWithUrl(newUrl);
		}

		protected void UpdateViewWithUrl(DynamicUrl url)
		{
			if (url == null)
			{
				ShortName = string.Empty;
				LongName = string.Empty;
				NoSelection = true;
				return;
			}

			string shortName = DynamicUrlDisplayString.GetDisplayString(url, Context);
			
			if (!string.IsNullOrEmpty(shortName))
			{
				// A trailing separator is removed first, then the text after the last separator is
				// kept. For example, "a/b/" becomes "a/b" and then "b", and "images/logo.png"
				// becomes "logo.png". A leading separator alone, as in "/x", is kept as is.
				int p = shortName.LastIndexOfAny(new[] {'\\', '/'});
				if ((p > 1) && (shortName.Length <= p + 1))
				{
					shortName = shortName.Substring(0, p);
					p = shortName.LastIndexOfAny(new[] {'\\', '/'});
				}
				if (p > 0)
				{
					shortName = shortName.Substring(p + 1);
				}
			}

			ShortName = shortName;
			LongName = url.ToUrlString(Context);
			// For content, content references and custom URLs, the long name shows the short name
			// followed by the full URL in parentheses.
			if (url.IsContentUrlReference || url.IsContent || url.IsCustomUrl)
			{
				LongName = ShortName + " (" + LongName + ")";
			}
			HasSelection = true;
		}
	}
}
