using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using ZalvaTro.Assets.Office;

namespace ZalvaTro.Assets.Office.Tests {
	public class SimplePowerPointSlideShowTests {
		// A 4:3 deck (720x540 pt) whose slides advance after 3000 ms, 50 ms and never.
		private static MemoryStream MakePptx(params long?[] advanceTimes) {
			const string p = "http://schemas.openxmlformats.org/presentationml/2006/main";
			const string r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
			var ids = new StringBuilder();
			var rels = new StringBuilder();
			var ms = new MemoryStream();
			using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
				for (int i = 0; i < advanceTimes.Length; i++) {
					ids.Append($"<p:sldId id=\"{256 + i}\" r:id=\"rId{i + 1}\"/>");
					rels.Append($"<Relationship Id=\"rId{i + 1}\" Target=\"slides/slide{i + 1}.xml\" Type=\"{r}/slide\"/>");
					string transition = advanceTimes[i] == null ? "" : $"<p:transition advTm=\"{advanceTimes[i]}\"/>";
					Write(zip, $"ppt/slides/slide{i + 1}.xml", $"<p:sld xmlns:p=\"{p}\"><p:cSld/>{transition}</p:sld>");
				}
				Write(zip, "ppt/presentation.xml", $"<p:presentation xmlns:p=\"{p}\" xmlns:r=\"{r}\"><p:sldIdLst>{ids}</p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"6858000\"/></p:presentation>");
				Write(zip, "ppt/_rels/presentation.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">{rels}</Relationships>");
			}
			ms.Position = 0;
			return ms;
		}

		private static void Write(ZipArchive zip, string name, string text) {
			using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
				w.Write(text);
		}

		private static SimplePowerPointSlideShow Open() {
			return new SimplePowerPointSlideShow(MakePptx(3000, 50, null), "deck.pptx", true);
		}

		[Fact]
		public void SeekFirstSlide_RaisesSlideChangedWithImageFittedToBox() {
			var show = Open();
			show.SetSlideSize(1920, 1080);
			var done = new ManualResetEventSlim();
			int width = 0, height = 0, index = -1;
			TimeSpan duration = TimeSpan.MinValue;
			show.SlideChanged += (s, e) => { width = e.Image.Width; height = e.Image.Height; index = e.SlideIndex; duration = e.Duration; done.Set(); };

			show.SeekFirstSlideAsync();

			Assert.True(done.Wait(10000));
			Assert.Equal(3, show.SlideCount);
			Assert.Equal(0, index);
			Assert.Equal(1440, width);
			Assert.Equal(1080, height);
			Assert.Equal(TimeSpan.FromSeconds(3), duration);
		}

		[Fact]
		public void SeekNextAndPrev_WrapOnlyWhenAllowed() {
			var show = Open();
			Assert.False(show.SeekPrevSlideAsync(false));
			Assert.True(show.SeekSlideIndexAsync(2));
			Assert.False(show.SeekNextSlideAsync(false));
			Assert.True(show.SeekNextSlideAsync(true));
			Assert.True(show.SeekPrevSlideAsync(true));
			Assert.False(show.SeekSlideIndexAsync(3));
		}

		[Fact]
		public void SlideDurations_ThresholdAndDefault() {
			var show = Open();
			Assert.Equal(TimeSpan.Zero, show.GetSlideDuration(1));
			Assert.Equal(new[] { 3000, 50, 10000 }, show.GetSlideDurations());
			Assert.Throws<ArgumentOutOfRangeException>(() => show.GetSlideDuration(3));
		}

		[Fact]
		public void GenerateSingleSlideImage_UsesSlideSize() {
			var show = Open();
			show.SetSlideSize(360, 1000);
			using (var image = show.GenerateSingleSlideImage(2)) {
				Assert.Equal(360, image.Width);
				Assert.Equal(270, image.Height);
			}
		}

		[Fact]
		public void SeekTaskFailure_ReportedThroughError() {
			var show = Open();
			var done = new ManualResetEventSlim();
			Exception error = null;
			show.Error += (s, e) => { error = e.Value; done.Set(); };
			show.SlideChanged += (s, e) => throw new InvalidOperationException("handler");

			show.SetSlideSize(100, 100);
			show.SeekFirstSlideAsync();

			Assert.True(done.Wait(10000));
			Assert.IsType<InvalidOperationException>(error);
		}

		[Fact]
		public void ManagedStreamIsDisposedAfterLoad() {
			var stream = MakePptx(0);
			new SimplePowerPointSlideShow(stream, "deck.PPSX", true);
			Assert.False(stream.CanRead);
		}

		[Fact]
		public void UnknownExtension_ThrowsAndLeavesStreamOpen() {
			var stream = MakePptx(0);
			Assert.Throws<ArgumentException>(() => new SimplePowerPointSlideShow(stream, "deck.odp", true));
			Assert.True(stream.CanRead);
		}

		[Fact]
		public void UnreadableFile_ThrowsAfterRetry() {
			var stream = new MemoryStream(Encoding.ASCII.GetBytes("not a presentation"));
			Assert.ThrowsAny<Exception>(() => new SimplePowerPointSlideShow(stream, "deck.pptx", false));
		}

		[Fact]
		public void LicenceIsNotSet_WithoutLicenceFile() {
			var show = Open();
			var field = typeof(SimplePowerPointSlideShow).GetField("_isLicensed", BindingFlags.NonPublic | BindingFlags.Static);
			Assert.False((bool)field.GetValue(null));
			Assert.Equal(3, show.SlideCount);
		}
	}
}
