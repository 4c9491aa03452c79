/*
 * Models a media parameter whose definition JSON lists allowed types under "mediaTypes".
 * ValidateDefinition parses that list into MediaTypes, checks that a playlist or PDF type stands
 * alone, and sets IsPlaylist. IsPlaylist then decides Format, whether the types count toward
 * DefinitionPropertyCount and whether AddJsonSchemaProperties writes "cloudMediaTypes". CreateJson
 * builds the same JSON shape from a list of types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using Util = ContentManager.Util;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class MediaParameter : ParameterBase
    {
        /// <summary>
        /// Key shared by parsing in ValidateDefinition and by MediaObject serialization.
        /// </summary>
        private const string DomainMediaTypes = "mediaTypes";
        
        private bool _isPlaylist;

        public MediaParameter(UndoManager undoManager) : base(undoManager)
        {
            MediaTypes = new ObservableCollectionExtendedWithUndo<MediaType>(undoManager);
        }

        public override bool SupportsDefinition => true;

        internal ObservableCollectionExtendedWithUndo<MediaType> MediaTypes { get; }

        /// <summary>
        /// A playlist counts only the base property; otherwise each type adds one, e.g. two
        /// non-playlist types give 3.
        /// </summary>
        public override int DefinitionPropertyCount => base.DefinitionPropertyCount + (IsPlaylist ? 0 : MediaTypes.Count);

        /// <summary>
        /// The playlist flag alone selects between the two format strings.
        /// </summary>
        public override string Format => IsPlaylist ? "cloud-media-playlist" : "cloud-media-drive-object";

        private bool IsPlaylist
        {
            get => _isPlaylist;
            set => Set(ref _isPlaylist, value);
        }

        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new MediaParameterEditorViewModel(viewModel);

        public override void ValidateDefinition(ParameterValueViewModel value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // Types are cleared before parsing, so a definition that fails to parse leaves none.
            MediaTypes.Clear();

            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                try
                {
                    var mediaTypesJson = Util.JsonUtil.GetPropertyValue(value.Value, DomainMediaTypes);
                    if (!string.IsNullOrWhiteSpace(mediaTypesJson))
                    {
                        var mediaTypes = JsonSerializer.Deserialize<List<MediaType>>(mediaTypesJson);
                        // A JSON null and an empty array both fall through to EmptyArray.
                        if (mediaTypes?.Count > 0)
                        {
                            // An unknown entry is reported, but it is still added to MediaTypes
                            // below along with the rest.
                            if (mediaTypes.Contains(MediaType.unknown))
                            {
                                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, "media type", MediaType.unknown));
                            }

                            var hasPlaylist = mediaTypes.Contains(MediaType.playlist);
                            // The combination rules apply only with more than one type, so a lone
                            // playlist or a lone PDF is accepted. Playlist is checked first, so a
                            // list with both reports only Playlist.
                            if (mediaTypes.Count > 1)
                            {
                                if (hasPlaylist)
                                {
                                    value.AddMessage(ValidationMessages.Get(ValidationMessage.NotAllowedInMediaParameter, "Playlist"));
                                }
                                else if (mediaTypes.Contains(MediaType.pdf))
                                {
                                    value.AddMessage(ValidationMessages.Get(ValidationMessage.NotAllowedInMediaParameter, "PDF"));
                                }
                            }

                            // Set even when messages were added above, so Format and the schema
                            // follow whatever list was parsed.
                            IsPlaylist = hasPlaylist;
                            // All parsed types are added, including ones that produced messages.
                            MediaTypes.AddRange(mediaTypes);
                        }
                        else
                        {
                            value.AddMessage(ValidationMessages.Get(ValidationMessage.EmptyArray, DomainMediaTypes));
                        }
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, DomainMediaTypes));
                    }
                }
                catch
                {
                    // Any failure while reading the property or deserializing is reported as
                    // invalid JSON.
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
                }
            }
            else
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefinitionRequired));
            }
        }

        public override void AddJsonSchemaProperties(IDictionary<string, object> properties)
        {
            base.AddJsonSchemaProperties(properties);
            if (!IsPlaylist)
            {
                // Writes the enum names as strings; a playlist writes no type list.
                properties.Add("cloudMediaTypes", MediaTypes.Select(i => i.ToString()).ToList());
            }
        }

        internal static string CreateJson(List<MediaType> mediaTypes)
        {
            if ((mediaTypes == null) || (mediaTypes.Count == 0))
            {
                // No selected types means no definition text.
                return string.Empty;
            }
            return Util.JsonUtil.PrettyPrint(new MediaObject { MediaTypes = mediaTypes });
        }

        /// <summary>
        /// Wrapper that gives the serialized JSON its single "mediaTypes" property.
        /// </summary>
        private class MediaObject
        {
            [JsonPropertyName(DomainMediaTypes)]
            public List<MediaType> MediaTypes { get; set; }
        }
    }
}
