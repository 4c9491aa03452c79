/*
 * Plays weather content by fetching a feed and turning it into a display Event.
 * HandlePlayRequested creates a WeatherAssets, starts an async retrieval from a URL built from the
 * location, and returns Wait. When the feed arrives, HandleFeedUpdated copies location and sun
 * times into Container.Event, calls Start on the first feed only, and raises a Feed property
 * change. SendMessage refetches only when the arguments change. Handlers are detached when assets
 * are about to change and attached afterwards, so only the current assets are subscribed.
 */
using System;
using System.Xml;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Weather;
using Signage.Assets;
using Signage.Contents;

namespace Signage.Weather
{
   /// <summary>
   /// Plays a weather conditions content item. 
   /// </summary>
   public class WeatherPlayer 
      : TypedContentPlayer<YahooWeatherContent>
   {
      /// <summary>
      /// Chosen once: the content's layout if set, otherwise a default layout.
      /// </summary>
      private readonly WeatherConditionsLayout _layout ;
      private const string ZipCodeKey = "ZipCode";
      public const string FeedPropertyName = "Feed";

      public WeatherPlayer(YahooWeatherContent content, InitialState state) : base(content, state)
      {
         if (TypedContent.Layout != null)
         {
            _layout = TypedContent.Layout;
         }
         else
         {
            _layout = WeatherConditionsLayout.CreateDefaultLayout();
         }
      }

      protected new WeatherAssets TypedAssets
      {
         get { return (WeatherAssets)Assets; }
      }

      public WeatherConditionsLayout Layout
      {
         get { return _layout; }
      }

      public override void SendMessage(QueryContainer arguments)
      {
         // The arguments are treated as changed when they go from null to non-null, or when
         // non-null current arguments are not equal to the new ones. Two nulls refetch nothing.
         if (Arguments == null && arguments != null || Arguments != null && !Arguments.Equals(arguments))
         {
            base.SendMessage(arguments);

            // Assets may not exist yet if no play request has happened, so they are created here
            // before fetching.
            if (Assets == null)
            {
               CreateAssets();
            }

            RetrieveAssets(arguments);
         }
      }

      protected virtual DynamicUrl FeedUrl(QueryContainer arguments)
      {
         // The location is trimmed and cut to five characters, for example "12345-6789" becomes
         // "12345".
         string location = GetLocation(TypedContent, Context, arguments).Trim();
         if (location.Length > 5)
         {
            location = location.Substring(0, 5);
         }

         return NwsWeatherFeed.RequestUrl(location);
      }


      protected override PlayRequestResult HandlePlayRequested()
      {
         CreateAssets();
         RetrieveAssets(Arguments);

         // Playback waits here; Start is called from HandleFeedUpdated once the first feed has
         // arrived.
         return PlayRequestResult.Wait;
      }


      private void CreateAssets()
      {
         SetAssets(new WeatherAssets(TypedContent, Context));
      }


      private void RetrieveAssets(QueryContainer arguments)
      {
         TypedAssets.RetrieveAsync(FeedUrl(arguments));
      }


      protected override void HandleAssetsChanging()
      {
         // Handlers are removed from the old assets before the base class handles the change.
         if (TypedAssets != null)
         {
            TypedAssets.ValidateFeed -= TypedAssets_ValidateFeed;
            TypedAssets.FeedUpdated -= TypedAssets_FeedUpdated;
         }

         base.HandleAssetsChanging();
      }


      protected override void HandleAssetsChanged()
      {
         if (TypedAssets != null)
         {
            TypedAssets.ValidateFeed += TypedAssets_ValidateFeed;
            TypedAssets.FeedUpdated += TypedAssets_FeedUpdated;
         }

         base.HandleAssetsChanged();
      }

      private void TypedAssets_ValidateFeed(object sender, Assets.ValidationEventArgs<XmlDocument, WeatherFeed> e)
      {
         // Even if the data in the feed is corrupt or invalid, let the player show the weather content (just with bad data).
         e.Output = FeedFromXml(e.Input);
         // Always valid, so every retrieved document is accepted as the feed.
         e.IsValid = true;
      }

      protected virtual WeatherFeed FeedFromXml(XmlDocument xml)
      {
         // NWS is the default but this method can be overridden to provide your own implementation.
         return new NwsWeatherFeed(xml);
      }

      private void TypedAssets_FeedUpdated(object sender, EventArgs e)
      {
         HandleFeedUpdated();
      }

      private void HandleFeedUpdated()
      {
         // This check runs again when the marshaled call re-enters, since the player may be
         // disposed in between.
         if (IsDisposed) return;

         if (InvokeRequired)
         {
            BeginInvoke(new Action(HandleFeedUpdated));
            return;
         }

         Event weatherEvent = new Event();

         var feed = Feed;

         // With no feed, an empty Event is still assigned, and Start still happens on the first
         // update.
         if (feed != null) 
         {
            feed.IsPreviewing = IsPreviewing;

            weatherEvent.SetValue("City", feed.City);
            weatherEvent.SetValue("State", feed.State);
            weatherEvent.SetValue("Country", feed.Country);

            // Formatted to two decimals, for example 40.7128 becomes "40.71".
            weatherEvent.SetValue("Latitude", feed.Latitude.ToString("0.00"));
            weatherEvent.SetValue("Longitude", feed.Longitude.ToString("0.00"));

            weatherEvent.SetValue("Sunrise", TimeUtil.FriendlyTimeSpan(feed.Sunrise));
            weatherEvent.SetValue("Sunset", TimeUtil.FriendlyTimeSpan(feed.Sunset));
         }

         // Note that weatherEvent may be blank due to not being able to find a weather station...
         Container.Event = weatherEvent;

         if (_isFirstFeed)
         {
            _isFirstFeed = false;
            Start();
         }

         InvokePropertyChanged(FeedPropertyName);
      }

      public WeatherFeed Feed
      {
         get { return TypedAssets?.Feed; }
      }

      /// <summary>
      /// Checks the ZipCode argument first, then the content's ZipCode. If both are missing or
      /// empty, it logs a warning and returns an empty string, so the result is never null.
      /// </summary>
      public static string GetLocation(YahooWeatherContent content, IPlayerContext context, QueryContainer arguments)
      {
         // Look for zip code argument first...
         string location = String.Empty;
         // Null arguments skip the lookup and leave location empty. A missing key falls through to
         // the content value.
         arguments?.Pairs.TryGetValue(ZipCodeKey, out location);


         // If still not defined, than use zip code parameter in content... 
         if (String.IsNullOrEmpty(location))
         {
            location = content.ZipCode;
            if (String.IsNullOrEmpty(location))
            {
               location = string.Empty;
               Logging.Logger.Warn("No zip code was found in content item \"" + content + "\" or argument.");
            }
         }

         return location;
      }


      /// <summary>
      /// Cleared on the first feed update, so Start runs only once.
      /// </summary>
      private bool _isFirstFeed = true;

   }
}
