/*
 * Creates WPF label view models from field data. Each one gets the player context supplied at
 * construction, which must not be null.
 */
using System;

using Signage.LiveData;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class WpfLabelFactory : ILabelFactory
	{
		private readonly IPlayerContext _context;

		public WpfLabelFactory(IPlayerContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			_context = context;
		}

		public LabelViewModel CreateViewModel(FieldData fieldData)
		{
			return new WpfLabelViewModel(fieldData, _context);
		}
	}
}
