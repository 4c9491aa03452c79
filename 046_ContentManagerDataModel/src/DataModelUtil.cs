using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A class used to host static utility methods for the content manager data model.
    /// </summary>
    public static class DataModelUtil
    {
        /// <summary>
        /// Returns a string representation of the type of the specified node.
        /// For example, if the specified node is an instance of the Company class this method will return the string specification "Project"
        /// </summary>
        public static string DisplayNameForLevel(ILevel level)
        {
            // Returns an empty string for null or for a type that is not in the list.
            string res = string.Empty;

            if(level != null)
            {
                // The order of the checks matters for subclasses: the first type that matches
                // wins.
                if(level is Company)
                    res = "Project";
                else if(level is SignApp)
                    res = "App";
                else if(level is FormatTemplate || level is ScheduledFormatTemplate)
                    res = "Template";
                else if(level is FormatTemplateRegion)
                    res = "Region";
                else if(level is Content)
                    res = "Content";
                else if(level is Group)
                    res = "Group";
                else if(level is Location)
                    res = "Folder";
                else if(level is CloudApp)
                    res = "Cloud Appmaker";
                else if(level is Machine machine)
                    res = machine.IsCloudApp ? "Cloud App" : "Channel";
                else if(level is Channel)
                    res = "Takeover";
                else if(level is Playlist)
                    res = "Playlist";
                else if(level is ScheduledFormatTemplateRegion)
                    res = "Scheduled Template Region";
                else if(level is ScheduledContent)
                    res = "Scheduled Content";
                else if(level is Subscription)
                    res = "Subscription";
                else if(level is User)
                    res = "User";
            }

            return res;
        }
    }
}
