/*
 * Plays VirtualEarthContent in a browser by sending commands to page script through InvokeScript
 * and by exposing public methods grouped under the script-handling region. Playing creates
 * WebMapsAssets, whose DocumentInfoChanged event feeds the DocumentInfo property. Body_OnLoad sets
 * up the map: ending info box, start position from the content's coordinates, address or a fixed
 * fallback, icon, you-are-here marker and idle timer. UpdateMarkers evaluates per-event markup to
 * place markers by coordinates or by address.
 */
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using static Logging;
using Signage.Assets;
using Signage.Browser;
using Signage.Contents;

namespace Signage.WebMaps {
	public class WebMapsPlayer : BrowserBasedPlayer<VirtualEarthContent> {
		public WebMapsPlayer(VirtualEarthContent content, InitialState state)
			: base(content, state) {
		}

		public override BrowserKind PreferredBrowser {
			get {
				return TypedContent.PreferredBrowser;
			}
		}

		/// <summary>
		/// Every play request builds fresh assets from the current content and asks to start.
		/// </summary>
		protected override PlayRequestResult HandlePlayRequested() {
			SetAssets(new WebMapsAssets(TypedContent, Context));
			return PlayRequestResult.Start;
		}

		private WebMapsAssets TypedAssets {
			get { return (WebMapsAssets)Assets; }
		}

		/// <summary>
		/// Detaching here and attaching in HandleAssetsChanged lets the DocumentInfoChanged handler
		/// follow whichever assets are current.
		/// </summary>
		protected override void HandleAssetsChanging() {
			if(TypedAssets != null) {
				TypedAssets.DocumentInfoChanged -= TypedAssets_DocumentInfoChanged;
			}

			base.HandleAssetsChanging();
		}

		protected override void HandleAssetsChanged() {
			if(TypedAssets != null) {
				TypedAssets.DocumentInfoChanged += TypedAssets_DocumentInfoChanged;
			}

			base.HandleAssetsChanged();
		}

		private void TypedAssets_DocumentInfoChanged(object sender, FieldEventArgs<BrowserDocumentInfo> e) {
			DocumentInfo = e.Value;
		}

		private BrowserDocumentInfo _documentInfo;
		public BrowserDocumentInfo DocumentInfo {
			get {
				return _documentInfo;
			}
			private set {
				// PropertyChanged fires only when the new info differs by object.Equals.
				if(!object.Equals(value, _documentInfo)) {
					_documentInfo = value;
					InvokePropertyChanged("DocumentInfo");
				}
			}
		}

		public void GetHtml() {
			TypedAssets.RetrieveAsync();
		}

		public virtual string GetKey() {
			return TypedContent.Key;
		}

		public virtual int GetZoomLevel() {
			return TypedContent.ZoomLevel;
		}

		private void GetYouAreHereLocationFromContent(out PointD? latLon, out string address) {
			// A coordinate location wins over an address; with neither, both outputs are null.
			if(TypedContent.YouAreHereLocation.HasValue) {
				latLon = TypedContent.YouAreHereLocation.Value;
				address = null;
			}
			else if(!string.IsNullOrEmpty(TypedContent.YouAreHereAddress)) {
				latLon = null;
				address = TypedContent.YouAreHereAddress;
			}
			else {
				latLon = null;
				address = null;
			}
		}

		private void GetYouAreHereInfoFromContent(out string title, out string description) {
			title = TypedContent.YouAreHereTitle;
			// A missing description becomes empty, but a null title stays null, and Body_OnLoad
			// then sets no you-are-here marker.
			description = TypedContent.YouAreHereDescription ?? "";
		}

		public void UpdateMarkers(System.Collections.Generic.IEnumerable<Event> visibleEvents, Event sourceEvent) {
			// Coordinate mode needs both field names; when it is configured, address markup is
			// ignored even if present.
			bool hasLatitudeAndLongitudeMarkup = !string.IsNullOrEmpty(TypedContent.LatitudeFieldName) && !string.IsNullOrEmpty(TypedContent.LongitudeFieldName);
			bool hasAddressMarkup = !string.IsNullOrEmpty(TypedContent.AddressMarkupText);

			if(!hasLatitudeAndLongitudeMarkup && !hasAddressMarkup) {
				// Nothing to do without markup information.
				return;
			}

			// One container is reused: ParentEvent stays the source event while Event is swapped
			// for each visible event before its markup is evaluated.
			LiveDataContainer container = CreateEventDataContainer();
			container.ParentEvent = sourceEvent;

			var eval = new Evaluator();

			bool foundAtLeastOneAddress = false;

			foreach(Event evt in visibleEvents) {
				container.Event = evt;

				string title = eval.Value(TypedContent.MarkerTitleMarkupText, container);
				string description = eval.Value(TypedContent.MarkerDescriptionMarkupText, container);
				string icon = eval.Value(TypedContent.MarkerIconMarkupText, container);

				if(hasLatitudeAndLongitudeMarkup) {
					// Lookup the latitude and longitude of this event.
					string latitudeText, longitudeText;

					// An event is skipped silently unless both fields exist, are non-empty and
					// parse with I18n.TryParseDouble.
					if(
						evt.TryGetValue(TypedContent.LatitudeFieldName, out latitudeText)
						&& !string.IsNullOrEmpty(latitudeText)
						&& evt.TryGetValue(TypedContent.LongitudeFieldName, out longitudeText)
						&& !string.IsNullOrEmpty(longitudeText)
					) {
						double latitude;
						double longitude;
						if(I18n.TryParseDouble(latitudeText, out latitude) && I18n.TryParseDouble(longitudeText, out longitude)) {
							AddMarker(latitude, longitude, title, description, icon);
						}
					}
				}
				else if(hasAddressMarkup) {
					// Create markup for an address marker.
					string address = eval.Value(TypedContent.AddressMarkupText, container);
					if(!string.IsNullOrEmpty(address)) {
						AddMarker(address, title, description, icon);
						foundAtLeastOneAddress = true;
					}
				}
			}

			// foundAtLeastOneAddress is only set in address mode, so coordinate mode always ends
			// with viewAllItems. Address mode calls it only when no address marker was added; for
			// example, three events of which two yield addresses skip it.
			if(!foundAtLeastOneAddress) {
				ViewAllItems();
			}
		}

		public virtual string GetRouteStartIconPath() {
			// Both route icons are file URLs built from AppResourcesPath.
			return "file:///" + Path.Combine(AppResourcesPath, "BingStart.png");
		}

		public virtual string GetRouteEndIconPath() {
			return "file:///" + Path.Combine(AppResourcesPath, "BingEnd.png");
		}

		public virtual void Log(string message) {
			Logger.InfoFormat("Web Maps: " + message);
		}



		#region Handle JScript



		/// <summary>
		/// Sends setWantEndingInfoBox first, then starts the map at coordinates or at an address,
		/// and starts the idle timer last. The coordinate path calls startVE, then the optional
		/// icon and the you-are-here marker; the address path passes title, description and icon to
		/// startVEAddress in one call.
		/// </summary>
		public void Body_OnLoad() {
			SetWantEndingInfoBox(TypedContent.WantEndingInfoBox);

			PointD? latLon;
			string address;
			// Without a channel the content's you-are-here settings are ignored and the fallback
			// position is used.
			if(Context.Channel == null) {
				latLon = null;
				address = null;
			}
			else {
				GetYouAreHereLocationFromContent(out latLon, out address);
			}

			string title, description;
			if(latLon.HasValue || !string.IsNullOrEmpty(address)) {
				GetYouAreHereInfoFromContent(out title, out description);
			}
			else {
				// Fall back to a default location.
				latLon = new PointD(39.75, -104.98);
				// The fallback coordinate comes with no title, so no you-are-here marker is set
				// for it.
				title = null;
				description = null;
			}

			int zoom = GetZoomLevel();
			// The you-are-here icon is markup text, evaluated against Container before use.
			string youAreHereIcon = new Evaluator().Value(TypedContent.YouAreHereIcon, Container);

			if(latLon.HasValue) {
				StartWebMaps(latLon.Value.X, latLon.Value.Y, zoom);
				if(!string.IsNullOrEmpty(youAreHereIcon)) {
					SetYouAreHereIcon(youAreHereIcon);
				}
				if(!string.IsNullOrEmpty(title)) {
					SetYouAreHere(latLon.Value.X, latLon.Value.Y, title, description);
				}
			}
			else {
				// In address mode the icon is passed to the script even when it is empty.
				StartWebMaps(address, zoom, title, description, youAreHereIcon);
			}

			StartIdleTimer(TypedContent.IdleTimerDuration);
		}

		public void HandleArguments() {
			// Arguments are forwarded to the page script only when present.
			if(Arguments != null) {
				InvokeScript(Arguments);
			}
		}

		private void SetWantEndingInfoBox(bool value) {
			InvokeScript("setWantEndingInfoBox", value);
		}

		private void StartWebMaps(double lat, double lon, int zoom) {
			InvokeScript("startVE", lat, lon, zoom);
		}

		private void StartWebMaps(string address, int zoom, string title, string description, string youAreHereIcon) {
			InvokeScript("startVEAddress", address, zoom, title, description, youAreHereIcon);
		}

		private void SetYouAreHere(double lat, double lon, string title, string description) {
			InvokeScript("setYouAreHere", lat, lon, title, description);
		}

		private void SetYouAreHereIcon(string value) {
			InvokeScript("setYouAreHereIcon", value);
		}

		public void ClearMarkers() {
			InvokeScript("clearItems");
		}

		public void AddMarker(double lat, double lon, string title, string description, string iconText) {
			InvokeScript("addItem", lat, lon, title, description, iconText);
		}

		public void AddMarker(string address, string title, string description, string iconText) {
			InvokeScript("addItemAddress", address, title, description, iconText);
		}

		public void ViewAllItems() {
			InvokeScript("viewAllItems");
		}

		#endregion
	}
}
