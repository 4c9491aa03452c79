/*
 * MEF export attribute for plugin classes. It exports them as IPlaylistPlayerPlugin and, as a
 * metadata attribute, publishes Name and Version as plugin metadata.
 */
using System;
using System.ComponentModel.Composition;

namespace ZalvaTro.Contracts.Plugins
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExportPlaylistPlayerPluginAttribute : ExportAttribute, IPlaylistPlayerPluginMetadata
    {
        public ExportPlaylistPlayerPluginAttribute()
            : base(typeof(IPlaylistPlayerPlugin))
        { }

        public string Name { get; set; }
        public string Version { get; set; }
    }
}
