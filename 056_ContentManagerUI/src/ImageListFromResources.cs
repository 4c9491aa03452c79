/*
 * Loads a fixed set of keyed 16x16 icons from the application resources into a caller-supplied
 * ImageList. The list is cleared first and then filled in a fixed order: single icons for
 * structure items, followed by media item types. Each media type is added through a helper that
 * stores the plain icon and then passes the same key with three suffixes to
 * UiUtil.AddOverlayImageToImageList. Callers can look images up by string key, or by index, which
 * follows the order of the Add calls.
 */
#region using statements
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Properties;
using ContentManager.UI.Utilities;
#endregion

namespace ContentManager.UI
{
    public static class ImageListFromResources
    {
        /// <summary>
        /// Clearing first means that after the call the list holds only the images added here, so
        /// calling it again rebuilds the list rather than appending a second copy.
        /// </summary>
        public static void LoadImageListFromResources(ImageList structureTreeImageList)
        {
            // Clear the image list.

            structureTreeImageList.Images.Clear();

            // Because the list was just cleared, each image's index equals its position in this
            // sequence: "network" gets index 0, "location" index 1, and so on.
            structureTreeImageList.Images.Add("network", Resources.cm_ico_16x16_network);
            structureTreeImageList.Images.Add("location", Resources.cm_ico_16x16_location);
            // The keys are the names callers use to find an image, so renaming a key here breaks
            // any lookup that uses the old string.
            structureTreeImageList.Images.Add("machine-type-unk", Resources.cm_ico_16x16_machine_type_unk);
            structureTreeImageList.Images.Add("template", Resources.cm_ico_16x16_template);
            structureTreeImageList.Images.Add("undefined", Resources.cm_ico_16x16_type_unk);
            structureTreeImageList.Images.Add("playlist", Resources.cm_ico_16x16_playlist);
            structureTreeImageList.Images.Add("db-sql", Resources.cm_ico_16x16_dbsql);
            structureTreeImageList.Images.Add("category", Resources.cm_ico_16x16_category);
            structureTreeImageList.Images.Add("db-xml", Resources.cm_ico_16x16_dbxml);
            structureTreeImageList.Images.Add("db-hosted", Resources.cm_ico_16x16_dbhosted);
            structureTreeImageList.Images.Add("system-user", Resources.cm_ico_16x16_user);
            structureTreeImageList.Images.Add("system-users", Resources.cm_ico_16x16_group);
            structureTreeImageList.Images.Add("channel", Resources.cm_ico_16x16_channel);
            structureTreeImageList.Images.Add("machine-type-h", Resources.cm_ico_16x16_machine_type_h);
            structureTreeImageList.Images.Add("playlist-disabled", Resources.cm_ico_16x16_playlist_disabled);
            structureTreeImageList.Images.Add("machine-type-v", Resources.cm_ico_16x16_machine_type_v);
            structureTreeImageList.Images.Add("subscription", Resources.cm_ico_16x16_subscription);
            structureTreeImageList.Images.Add("region", Resources.cm_ico_16x16_region);
            structureTreeImageList.Images.Add("acl", Resources.cm_ico_16x16_acl);
            structureTreeImageList.Images.Add("settings", Resources.cm_ico_16x16_settings);
            structureTreeImageList.Images.Add("channel-disabled", Resources.cm_ico_16x16_channel_disabled);
            structureTreeImageList.Images.Add("machine-disabled", Resources.cm_ico_16x16_machine_disabled);
            structureTreeImageList.Images.Add("cloud-deployment", Resources.cm_ico_16x16_cloud_deployment);
            structureTreeImageList.Images.Add("cloud-deployment-disabled", Resources.cm_ico_16x16_cloud_deployment_disabled);
            structureTreeImageList.Images.Add("cloud-app", Resources.cm_ico_16x16_cloud_app);

            // Each media type is added under a short key with its base icon, followed by its
            // overlay variants, so these entries come after all the structure icons.
            AddIconsForWorkflowItem("ppt", Resources.PowerPoint16, structureTreeImageList);
            AddIconsForWorkflowItem("flash", Resources.Flash16, structureTreeImageList);
            AddIconsForWorkflowItem("img", Resources.Image16, structureTreeImageList);
            AddIconsForWorkflowItem("video", Resources.Video16, structureTreeImageList);
            AddIconsForWorkflowItem("quicktime", Resources.QuickTime16, structureTreeImageList);
            AddIconsForWorkflowItem("pdf", Resources.PDF16, structureTreeImageList);
            AddIconsForWorkflowItem("doc", Resources.Word16, structureTreeImageList);
            AddIconsForWorkflowItem("rss", Resources.Feed16, structureTreeImageList);
            AddIconsForWorkflowItem("text", Resources.Text16, structureTreeImageList);
            AddIconsForWorkflowItem("tv", Resources.LiveTv16, structureTreeImageList);
            AddIconsForWorkflowItem("weather", Resources.Weather16, structureTreeImageList);
            AddIconsForWorkflowItem("live-data", Resources.livedata16, structureTreeImageList);
            AddIconsForWorkflowItem("html", Resources.Html16, structureTreeImageList);
            AddIconsForWorkflowItem("html-app", Resources.HtmlApp16, structureTreeImageList);
            AddIconsForWorkflowItem("wayfinding", Resources.Wayfinding16, structureTreeImageList);
            AddIconsForWorkflowItem("date", Resources.DateTime16, structureTreeImageList);
            AddIconsForWorkflowItem("bing", Resources.BingMaps16, structureTreeImageList);
            AddIconsForWorkflowItem("controlpad", Resources.ControlPad16, structureTreeImageList);
            AddIconsForWorkflowItem("progressive", Resources.Progressives16, structureTreeImageList);
            AddIconsForWorkflowItem("xls", Resources.Excel16, structureTreeImageList);
            AddIconsForWorkflowItem("contentfeed", Resources.ContentFeed16, structureTreeImageList);
            AddIconsForWorkflowItem("mixer", Resources.Mixer16, structureTreeImageList);
            AddIconsForWorkflowItem("chart", Resources.Chart16, structureTreeImageList);
            AddIconsForWorkflowItem("app", Resources.cm_ico_16x16_app, structureTreeImageList);
        }

        /// <summary>
        /// Adds baseImage under baseKey, then asks UiUtil to add one variant for each workflow
        /// state, passing the base key with a suffix and an overlay image.
        /// </summary>
        private static void AddIconsForWorkflowItem(string baseKey, Image baseImage, ImageList structureTreeImageList)
        {
            // The base image is added under the bare key before the overlay calls, which receive
            // that same key along with the suffixes "-revised", "-pending" and "-rejected".
            structureTreeImageList.Images.Add(baseKey, baseImage);
            UiUtil.AddOverlayImageToImageList(baseKey, "-revised", Resources.cm_ico_16x16_overlay_revised, structureTreeImageList);
            UiUtil.AddOverlayImageToImageList(baseKey, "-pending", Resources.cm_ico_16x16_overlay_pending, structureTreeImageList);
            UiUtil.AddOverlayImageToImageList(baseKey, "-rejected", Resources.cm_ico_16x16_overlay_rejected, structureTreeImageList);

        }
    }
}
