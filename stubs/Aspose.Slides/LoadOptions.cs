// Stand-in for the paid Aspose.Slides library (not its code): load options, as part 031 calls them.
namespace Aspose.Slides {
	public enum LoadFormat {
		Auto,
		Ppt,
		Pptx
	}

	public class LoadOptions {
		public LoadOptions(LoadFormat loadFormat) {
			LoadFormat = loadFormat;
		}

		public LoadFormat LoadFormat { get; set; }
	}
}

namespace Aspose.Slides.Export {
	public enum SaveFormat {
		Ppt,
		Pdf,
		Pptx
	}
}
