/*
 * Lists the sub-kinds a content library item can have, gives every member except Unknown a
 * lowercase EnumMember text name, and sends JSON conversion of the type through
 * LenientStringEnumConverter.
 */
using ContentManager.Util;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary;

[JsonConverter(typeof(LenientStringEnumConverter<ItemSubType>))]
    public enum ItemSubType { // Open values is a bit strange, work around required
        [EnumMember(Value = "app")] App,
        [EnumMember(Value = "audio")] Audio,
        [EnumMember(Value = "document")] Document,
        [EnumMember(Value = "folder")] Folder,
        [EnumMember(Value = "image")] Image,
        /// <summary>
        /// The text name "imageseq" is not simply the lowercased member name.
        /// </summary>
        [EnumMember(Value = "imageseq")] ImageSequence,
        [EnumMember(Value = "other")] Other,
        [EnumMember(Value = "pdf")] Pdf,
        [EnumMember(Value = "playlist")] Playlist,
        [EnumMember(Value = "presentation")] Presentation,
        [EnumMember(Value = "spreadsheet")] Spreadsheet,
        [EnumMember(Value = "table")] Table,
        [EnumMember(Value = "vector")] Vector,
        [EnumMember(Value = "video")] Video,
        [EnumMember(Value = "zip")] Zip,
        [EnumMember(Value = "mixer")] Mixer,
        [EnumMember(Value = "htmlapp")] HtmlApp,
        /// <summary>
        /// Unknown alone has no EnumMember name, and its implicit number comes after HtmlApp, so
        /// adding members above it shifts that number.
        /// </summary>
        Unknown,
    }
