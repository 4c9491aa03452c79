using System;
using System.IO;
using System.Text;
using System.Threading;
using ContentManager.DataModel;
using Signage.Contents;
using Signage.Pdf;
using Xunit;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewPdf;

namespace ZalvaTro.PlayerViewPdf.Tests
{
	public sealed class PdfSlideShowTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "pdf008-" + Guid.NewGuid().ToString("N"));
		readonly PdfPlayer _player;

		public PdfSlideShowTests()
		{
			Directory.CreateDirectory(_dir);
			string path = Path.Combine(_dir, "three.pdf");
			File.WriteAllText(path,
				"%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
				"2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R 5 0 R] /Count 3 /MediaBox [0 0 612 792] >> endobj\n" +
				"3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n4 0 obj << /Type /Page /Parent 2 0 R >> endobj\n" +
				"5 0 obj << /Type /Page /Parent 2 0 R >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n", Encoding.ASCII);

			_player = new PdfPlayer(new PdfContent { Name = "Pdf" }, new InitialState((Signage.IPlayer)null, null, false, new BasicContext()));
			// The player sets DocumentInfo once its asset download is done; no download runs here.
			typeof(PdfPlayer).GetProperty("DocumentInfo").SetValue(_player, new FileInfo(path));
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void OpensWithoutLicenceAndCountsPages()
		{
			// No licence file is embedded: SetLicense fails (logged) on each new show, which still opens the document.
			using (var first = new PdfSlideShow(_player, true))
			using (var second = new PdfSlideShow(_player, true))
			{
				Assert.Equal(3, first.PageCount);
				Assert.Equal(3, second.PageCount);
			}
		}

		[Theory]
		[InlineData("next next next", "next", false)]
		[InlineData("next next next", "wrapnext", true)]
		[InlineData("prev", "next", true)]          // prev without wrap from the start stays put
		[InlineData("wrapprev", "next", false)]     // wrapping prev from the start goes to the last page
		[InlineData("last", "next", false)]
		[InlineData("last prev prev prev", "next", true)]
		[InlineData("first", "index3", false)]
		[InlineData("first", "index-1", false)]
		[InlineData("first", "index2", true)]
		public void SeeksFollowPageBoundsAndWrapping(string setup, string last, bool expected)
		{
			using (var show = new PdfSlideShow(_player, true))
			{
				foreach (string step in setup.Split(' '))
					Seek(show, step);
				Assert.Equal(expected, Seek(show, last));
			}
		}

		static bool Seek(PdfSlideShow show, string step)
		{
			switch (step)
			{
				case "next": return show.SeekNextPageAsync(false);
				case "wrapnext": return show.SeekNextPageAsync(true);
				case "prev": show.SeekPrevPageAsync(false); return true;
				case "wrapprev": show.SeekPrevPageAsync(true); return true;
				case "first": show.SeekFirstPageAsync(); return true;
				case "last": show.SeekLastPageAsync(); return true;
				default: return show.SeekPageIndexAsync(int.Parse(step.Substring(5)));
			}
		}

		[Fact]
		public void FailedPageReadRaisesErrorAndNoSlide()
		{
			using (var show = new PdfSlideShow(_player, true))
			using (var raised = new ManualResetEventSlim())
			{
				Exception error = null;
				bool slide = false;
				show.SlideChanged += (s, e) => slide = true;
				show.Error += (s, e) => { error = e.Value; raised.Set(); };

				// No download service is registered, so the slide cache lookup fails.
				Assert.True(show.SeekNextPageAsync(false));

				Assert.True(raised.Wait(TimeSpan.FromSeconds(10)));
				Assert.NotNull(error);
				Assert.False(slide);
			}
		}

		[Fact]
		public void DisposedShowRefusesSeeks()
		{
			var show = new PdfSlideShow(_player, true);
			show.Dispose();

			Assert.False(show.SeekNextPageAsync(true));
			Assert.False(show.SeekPageIndexAsync(0));
		}
	}
}
