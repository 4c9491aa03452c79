/*
 * Maps a content item to the ContentPlayer subclass that plays it, then resolves the new player's
 * properties. Create calls CreateCore, which chooses the player in a type-pattern switch on the
 * content's runtime type. The first matching case wins, so case order decides the outcome for any
 * content that matches more than one pattern. The host RegionPlayer's region, when there is one,
 * decides between scrolling and plain players and is named in the null-content error. Unsupported
 * or unresolvable content throws instead of yielding a player.
 */
using System;

using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

using Signage.Apps;
using Signage.Browser;
using Signage.Charts;
using Signage.Clock;
using Signage.Contents;
using Signage.Image;
using Signage.LiveData;
using Signage.Office;
using Signage.Pdf;
using Signage.Progressive;
using Signage.Regions;
using Signage.Rss;
using Signage.ScreenFlush;
using Signage.Text;
using Signage.TV;
using Signage.Video;
using Signage.Weather;
using Signage.WebMaps;
using Signage.Wayfinding;

namespace Signage 
{
    public class ContentPlayerFactory 
    {
        /// <summary>
        /// Every CreateCore branch either assigns a player or throws, so this returns a non-null,
        /// property-resolved player or propagates the exception.
        /// </summary>
        public ContentPlayer Create(Content content, InitialState initialState) 
        {
            ContentPlayer player = CreateCore(content, initialState);
            Initialize(player);

            return player;
        }

        private ContentPlayer CreateCore(Content content, InitialState initialState) 
        {
            FormatTemplateRegion region;
            // When the host is not a RegionPlayer, the `as` cast yields null, so region stays null
            // and text and syndicated content get their non-scrolling players.
            RegionPlayer hostRegionPlayer = initialState.HostPlayer as RegionPlayer;
            region = hostRegionPlayer != null ? hostRegionPlayer.ScheduledRegion.Region : null;

            if (content == null) 
            {
                // The region name is appended only when known, which helps locate where the null
                // content was scheduled.
                throw new ArgumentException("Null content supplied to ContentPlayerFactory." + (region == null ? string.Empty : " Target region: " + region.Name));
            }

            ContentPlayer player;

            switch (content) 
            {
                case ClockContent cc: 
                    player = new DigitalClockPlayer(cc, initialState); 
                    break;

                case EventListContent tc: 
                    player = new LiveDataPlayer(tc, initialState); 
                    break;

                case PowerPointContent pc: 
                    player = new PowerPointSssPlayer(pc, initialState); 
                    break;

                case FlashContent fc: 
                    // Flash is accepted only when it is a screen-flush item. Any other Flash
                    // content throws with its name and ID so it can be skipped.
                    if (fc.IsScreenFlush()) 
                        player = new ScreenFlushPlayer(content, initialState); 
                    else 
                        throw new ArgumentException("Flash is not supported. This item will be skipped on the player. Name: " + content.Name + " ID: " + content.UniqueId);

                    break;

                case VideoContent vc: 
                    player = new VideoPlayer(vc, initialState); 
                    break;

                case TextContent tc: 
                    // Text content scrolls only when a RegionPlayer host's region asks for it;
                    // without a region it uses the plain text player.
                    player = region != null && region.ScrollsText ? (ContentPlayer)new ScrollingTextPlayer(tc, initialState) : new TextPlayer(tc, initialState);
                    break;

                case ImageContent ic: 
                    player = new ImagePlayer(ic, initialState); 
                    break;

                case PdfContent pdfc: 
                    player = new PdfPlayer(pdfc, initialState); 
                    break;

                case YahooWeatherContent wc: 
                    player = new WeatherPlayer(wc, initialState); 
                    break;

                case SignApp app: 
                    player = new AppPlayer(app, initialState); 
                    break;

                case SlotTopperContent oc: 
                    player = new OdometerPlayer(oc, initialState); 
                    break;

                case TvContent tvc: 
                    player = new TvPlayer(tvc, initialState); 
                    break;

                case SyndicatedContent sc: 
                    // Syndicated content follows the same region-driven scroll choice as text.
                    player = region != null && region.ScrollsText ? (ContentPlayer)new ScrollingSyndicatedPlayer(sc, initialState) : new SyndicatedPlayer(sc, initialState);
                    break;

                case ChartContent cc: 
                    player = new ChartPlayer(cc, initialState); 
                    break;

                case HtmlAppContent hac: 
                    player = new HtmlAppPlayer(hac, initialState); 
                    break;

                case HtmlContent hc: 
                    player = new HtmlPlayer(hc, initialState); 
                    break;

                case DocumentContent dc: 
                    // Word availability is checked at creation time. Without Word, this throws
                    // ApplicationException rather than the ArgumentException used for unknown
                    // types.
                    if (MicrosoftOfficeHelper.IsWordInstalled) 
                        player = new MicrosoftWordPlayer(dc, initialState); 
                    else 
                        throw new ApplicationException("Cannot play content. Microsoft Word is not installed or can't be started.");

                    break;

                case ExcelContent ec: 
                    player = new ExcelPlayer(ec, initialState); 
                    break;

                case MapContent mc: 
                    player = new MapPlayer(mc, initialState); 
                    break;

                case VirtualEarthContent vec: 
                    player = new WebMapsPlayer(vec, initialState); 
                    break;

                case IClassBased hcb: 
                    // The content names its player class by string. Type.GetType returns null for
                    // a name it cannot resolve, and types outside the calling assembly and the
                    // core library need an assembly-qualified name.
                    var type = Type.GetType(hcb.PlayerClassName);

                    if (type == null) 
                    {
                        throw new ApplicationException("Unknown player class name: " + hcb.PlayerClassName);
                    }

                    // This uses the parameterless constructor, so unlike the other cases the
                    // content and initialState are not handed to this player. The cast throws if
                    // the type is not a ContentPlayer.
                    player = (ContentPlayer)Activator.CreateInstance(type);

                    if (player == null) 
                    {
                        throw new ApplicationException("Unable to create player class: " + hcb.PlayerClassName);
                    }

                    break;

                default:
                    // The runtime type, name and ID in the message identify which item fell
                    // through every case.
                    throw new ArgumentException("Cannot create content player. Unknown content type: " + content.GetType() + ". Name: " + content.Name + " ID: " + content.UniqueId);
            }

            return player;
        }

        private static void Initialize(ContentPlayer player) 
        {
            // Property resolution runs for every created player, including class-based ones, after
            // construction.
            ContentPlayerPropertyResolver.Create(player).Resolve();
        }
    }
}
