/*
 * One row of the URL list. It wraps a DynamicUrl and displays it through the owning list's player
 * context. Disposal only sets IsDisposed, leaving any cleanup to overrides of Dispose(bool).
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public class DynamicUrlListEditorItem : IDisposable
	{
		public DynamicUrlListEditorItem( DynamicUrl url, DynamicUrlListViewModel viewModel )
		{
			Url       = url;
			ViewModel = viewModel;
		}

		public DynamicUrl Url { get; }

		public IPlayerContext Context
		{
			get
			{
				return ViewModel.Context;
			}
		}

		protected DynamicUrlListViewModel ViewModel { get; }


		public override string ToString( )
		{
			return
				DynamicUrlDisplayString.GetDisplayString( Url, Context );
		}

		public bool IsDisposed { get; private set; }

		~DynamicUrlListEditorItem( )
		{
			Dispose( false );
		}

		public void Dispose( )
		{
			Dispose( true );
			// After an explicit Dispose the finalizer no longer runs.
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
			IsDisposed = true;
		}
	}
}
