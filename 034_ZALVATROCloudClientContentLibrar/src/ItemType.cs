/*
 * Lists the top-level item kinds, with EnumMember text names such as "drive-item" and JSON
 * conversion through LenientStringEnumConverter; only Unknown has no text name.
 */
using ContentManager.Util;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary;

[JsonConverter(typeof(LenientStringEnumConverter<ItemType>))]
    public enum ItemType { // Open values is a bit strange, work around required
        [EnumMember(Value = "drive-item")] DriveItem,
        [EnumMember(Value = "folder")] Folder,
        [EnumMember(Value = "playlist")] Playlist,
        [EnumMember(Value = "table")] Table,
        Unknown,
    }
