using System;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Contracts.Base.Controls;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewPdf;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Transitions;
using Signage;
using Signage.Contents;
using Signage.LiveData;
using Signage.Pdf;

namespace ZalvaTro.PlayerViewWpf.Pdf
{
	/// <summary>
	/// A view of a <see cref="PdfPlayer"/>.
	/// </summary>
	/// <see cref="PdfPlayer"/>
	public class PdfPlayerView : TypedContentPlayerView<PdfPlayer>
	{
		private Panel _imageContainer;
		private Panel _oldImageContainer;
		private PdfSlideShow _slideShow;
		private object _waitToken;

		/// <summary>Initializes a new instance of the <see cref="PdfPlayerView"/> class.</summary>
		/// <param name="pp">The <see cref="PdfPlayer"/> whose operations are to be represented.</param>
		/// <param name="regionView">The <see cref="RegionPlayerView"/> on which operations raised by the
		/// <paramref name="pp"/> are to occur.</param>
		public PdfPlayerView(PdfPlayer pp, RegionPlayerView regionView)
			: base(pp, regionView)
		{

		}


		/// <summary>Perform WPF-specific tasks on starting.</summary>
		/// <param name="e">The <see cref="StartingEventArgs" /> instance containing the event data.</param>
		/// <returns>A <see cref="Task" /> representing the execution of WPF-specific tasks on start.</returns>
		protected override System.Threading.Tasks.Task HandlePlayerStarting(StartingEventArgs e)
		{
			TypedPlayer.SeekRequested += Player_SeekRequested;
			TypedPlayer.PageCountRequested += Player_PagesInPdfDocRequested;

			// Player start is held until the first slide has been shown or 30 seconds pass. The
			// token is released in SlideShow_SlideChanged.
			_waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));
			_slideShow = new PdfSlideShow(TypedPlayer, true);
			_slideShow.SlideChanged += SlideShow_SlideChanged;
			_slideShow.Error += SlideShow_Error;
			_slideShow.SeekFirstPageAsync();
			return System.Threading.Tasks.Task.CompletedTask;
		}

		private void SlideShow_SlideChanged(object sender, PdfSlideEventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}

			ImageSource image;
			try
			{
				image = e.CreateImage();
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("PdfPlayerView: Unable to convert to WPF image.", ex);
				Player.InvokeUnableToPlay(ex);
				return;
			}

			var oldContainer = _imageContainer;
			// The container being replaced is kept so OnTransitionCompleted can remove it once the
			// transition has finished.
			_oldImageContainer = _imageContainer; // Used in transition completed callback if transition is used.

			var image2 = new Image
			{
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Stretch = Stretch.Uniform,
				StretchDirection = StretchDirection.DownOnly,
				Source = image
			};
			RenderOptions.SetBitmapScalingMode(image2, BitmapScalingMode.HighQuality);

			_imageContainer = new PilePanel
			{
				Background = System.Windows.Media.Brushes.Transparent,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch
			};
			_imageContainer.Children.Add(image2);

			// The new container inherits this view's template and content views through bindings,
			// so elements inside it can resolve them.
			_imageContainer.SetBinding(TemplatePlayerView.TemplateViewProperty,
			                           new Binding(TemplatePlayerView.TemplateViewProperty.Name) {Source = this});

			_imageContainer.SetBinding(ContentViewProperty,
			                           new Binding(ContentViewProperty.Name) {Source = this});

			
			Children.Add(_imageContainer);

			// Only the first slide releases the wait token. Later slides find it null.
			var token = _waitToken;
			_waitToken = null;
			if (token != null)
			{
				Player.ListenerReady(token);
			}

			if (oldContainer != null)
			{
				TransitionOut(oldContainer);
			}
		}

		private void TransitionOut(FrameworkElement oldContainer)
		{
			var transitionData = Player.ComputeInTransitionData(out _);

			var success = (transitionData != null) &&
			              TryPerformTransition(transitionData,
			                                   _imageContainer,
			                                   null,
			                                   () => oldContainer,
			                                   true);

			// If there is no transition, or it cannot run, the old page is removed at once.
			// Otherwise it stays until OnTransitionCompleted.
			if (!success && Children.Contains(oldContainer))
			{
				Children.Remove(oldContainer); // Remove image transitioned away from.
			}
		}

		/// <summary>Raises the <see cref="ContentPlayerView.TransitionCompleted"/> event.</summary>
		/// <param name="e">The <see cref="TransitionPanelTransitionEventArgs"/> instance containing the event data.</param>
		protected override void OnTransitionCompleted(TransitionPanelTransitionEventArgs e)
		{
			base.OnTransitionCompleted(e);

			var oldImageContainer = _oldImageContainer;

			// Only the transition away from the latest replaced container clears it. A completion
			// for any other object is ignored.
			if (ReferenceEquals(e.OldObject, oldImageContainer))
			{
				if (Children.Contains(oldImageContainer))
				{
					Children.Remove(oldImageContainer);
				}

				_oldImageContainer = null;
			}
		}

		private void SlideShow_Error(object sender, FieldEventArgs<Exception> e)
		{
			Player.InvokeUnableToPlay(e.Value);
		}

		/// <summary>Attempts to print the PDF document to an assumed printer using help from
		/// <see cref="Printer"/>.</summary>
		/// <param name="e">The <see cref="PrintFromScriptEventArgs"/> instance containing the event data.</param>
		/// <see cref="Print(string,string[],IPlayerContext)"/>
		protected override void HandlePrintRequested(PrintFromScriptEventArgs e)
		{
			var info = TypedPlayer.DocumentInfo;

			if (info == null || !File.Exists(info.FullName))
			{
				Logging.Logger.Error("Couldn't print PDF, because document path is null or document doesn't exist.");
				return;
			}

			// Printing is posted to run after this handler returns, and Result reports only that
			// the request was accepted. The tuple carries the arguments because the callback gets
			// a single state object.
			System.Threading.SynchronizationContext.Current.Post(state =>
			{
				var (path, arguments, context) = (Tuple<string, string[], IPlayerContext>) state;
				Print(path, arguments, context);
			}, System.Tuple.Create(info.FullName, e.Arguments, Player.Context));

            e.Result = true;
		}

		/// <summary>Prints a PDF document in its entirety.</summary>
		/// <param name="path">The path of the PDF to be printed.</param>
		/// <param name="arguments">Arguments to be sent to the printer.</param>
		/// <param name="context">Context information from the player operating for this instance.</param>
		[STAThread]
		public static void Print(string path, string[] arguments, IPlayerContext context)
		{
			try
			{
				using (var printer = new Printer(context, arguments))
				using (var paginator = new PdfDocumentPaginator(path, printer))
				{
					// An empty document is logged and skipped rather than sent to the printer as a
					// blank job.
					if (paginator.PageCount == 0)
					{
						Logging.Logger.Warn("PDF Printer: Image source had nothing to print. Ignoring print request.");
						return;
					}

					printer.Print(paginator);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("PdfPlayerView: Error printing.", ex);
			}
		}

		#region Seek Handlers

		private void Player_SeekRequested(object sender, SeekEventArgs e)
		{
			if (IsDisposed || _slideShow == null)
			{
				return;
			}

			switch (e.Operation)
			{
				case SeekOperation.FirstPage:
					_slideShow.SeekFirstPageAsync();
					break;
				case SeekOperation.LastPage:
					_slideShow.SeekLastPageAsync();
					break;
				case SeekOperation.PrevPage:
					_slideShow.SeekPrevPageAsync(e.CanWrap);
					break;
				case SeekOperation.NextPage:
					// A forward seek that fails, for example at the last page without wrapping,
					// asks the player to stop.
					if (!_slideShow.SeekNextPageAsync(e.CanWrap))
					{
						e.WantStop = true;
					}
					break;
				case SeekOperation.PageNumber:
					// Seek page numbers start at 1 and the slide show counts from 0, so page 1 is
					// index 0.
					if (!_slideShow.SeekPageIndexAsync(e.PageNumber - 1))
					{
						Logging.Logger.WarnFormat("PDF player Seek: Page number argument \"{0}\" out of range. Ignoring request.", e.PageNumber);
					}
					break;
			}
		}

		private void Player_PagesInPdfDocRequested(object sender, FieldEventArgs<int> e)
		{
			e.Value = _slideShow.PageCount;
		}

		#endregion

		#region IDisposable Members

		/// <summary>Releases the unmanaged resources used by the <see cref="PdfPlayerView"/> and optionally releases the managed resources.</summary>
		/// <param name="disposing">If <see langword="true" />, release both managed and unmanaged resources; otherwise, release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				TypedPlayer.SeekRequested -= Player_SeekRequested;
				TypedPlayer.PageCountRequested -= Player_PagesInPdfDocRequested;

				if (_slideShow != null)
				{
					_slideShow.SlideChanged -= SlideShow_SlideChanged;
					_slideShow.Error -= SlideShow_Error;
					_slideShow.Dispose();
					_slideShow = null;
				}
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
