/*
 * Marks a class to be exported through MEF under the INetworkTreePlugin contract, with its Name
 * and Version carried as export metadata.
 */
using System;
using System.ComponentModel.Composition;

namespace ZalvaTro.ManagerContracts.Plugins
{
	/// <summary>
	/// MetadataAttribute makes MEF copy this attribute's properties into the export's metadata.
	/// </summary>
	[MetadataAttribute]
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ExportNetworkTreePluginAttribute : ExportAttribute, INetworkTreePluginMetadata
	{
		public ExportNetworkTreePluginAttribute() : base(typeof(INetworkTreePlugin))
		{
			
		}

		public string Name { get; set; }

		public string Version { get; set; }
	}
}
