/*
 * Attribute for a single property, giving the content types its URL editor may browse and the
 * editor's caption.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	[AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
	public sealed class DynamicUrlPropertiesAttribute : Attribute
	{
		public IEnumerable<Type> ContentTypes { get; set; }

		public string EditorCaption { get; set; }
	}
}
