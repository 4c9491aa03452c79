/*
 * Picks a hot-spot shape for a rectangle inside a container. It anchors the rectangle to the
 * container corner nearest its position and looks for an existing shape covering that anchored
 * area. If none is found, it builds a new rectangle shape in corner-relative terms and reports it
 * through isNew.
 */
using ContentManager.DataModel;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.WpfBridge;

public static class HotSpotUtil {
    /// <summary>
    /// Each read builds a new two-item array of key/value pairs.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, string>> DefaultMacroItems {
        get {
            return new[] {
                new KeyValuePair<string, string>("Show Configuration Dialog", "Player.ShowConfigurationDialog();"),
                new KeyValuePair<string, string>("Set Channel", "Player.Command(SetChannel, ChannelId=<id>);"),
            };
        }
    }

    public static PlayerHotSpotShape CreateOrFindShape(IEnumerable<PlayerHotSpotShape> spots, double hotSpotX, double hotSpotY, double hotSpotWidth, double hotSpotHeight, double containerWidth, double containerHeight, out bool isNew) {
        // Relative displacement (0 or 1) of the container corner nearest the hot spot, and the signed size extending inward from it.
        double xDisplacement, xDisplacedWidth;
        // A point exactly at the midpoint counts as left or top. For example, with a container 800
        // wide, hotSpotX 500 picks the right edge and a width of -hotSpotWidth.
        if (hotSpotX <= (containerWidth / 2)) {
            xDisplacement = 0;
            xDisplacedWidth = hotSpotWidth;
        } else {
            xDisplacement = 1;
            xDisplacedWidth = -hotSpotWidth;
        }

        double yDisplacement, yDisplacedHeight;
        if (hotSpotY <= (containerHeight / 2)) {
            yDisplacement = 0;
            yDisplacedHeight = hotSpotHeight;
        } else {
            yDisplacement = 1;
            yDisplacedHeight = -hotSpotHeight;
        }

        // The test point is the centre of a hot-spot-sized box at the chosen corner, not the hot
        // spot's own position. For example, an 800x600 container with a 100x50 spot at (500,100)
        // gives testX = 800 - 50 = 750 and testY = 0 + 25 = 25.
        var testX = (xDisplacement * containerWidth) + (xDisplacedWidth / 2.0);
        var testY = (yDisplacement * containerHeight) + (yDisplacedHeight / 2.0);

        // If several shapes accept the point, the last one in the sequence wins. An empty sequence
        // yields null, so a new shape is made.
        var result = spots.LastOrDefault(
            spot => spot.Contains(testX, testY, containerWidth, containerHeight)
            );
        isNew = result == null;

        if (isNew) {
            // The new shape is only returned, not added to spots; isNew tells the caller to store
            // it.
            result = new PlayerHotSpotRectangle(xDisplacement, yDisplacement, xDisplacedWidth, yDisplacedHeight);
        }

        return result;
    }
}
