using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.Json;
using Xunit;
using ZalvaTro.PlayerViewCommon;

// Only the parts that run without WPF's runtime and Windows APIs: the script builder and the GDI+ image size
// helper. BrowserComponent, WindowsFormsHostComponent and TaskbarInfo need WPF types or user32/shell32.
public class JavaScriptBuilderTests
{
    [Fact]
    public void RemoveElements_EmbedsIdsAsJsonArrayThatReadsBackUnchanged()
    {
        var ids = new[] { "plain", "quo\"te", "back\\slash", "</script>", "it's" };
        var builder = new JavaScriptBuilder();

        builder.RemoveElements(ids);

        string script = builder.ToString();
        const string prefix = "var ids = ";
        int start = script.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length;
        int end = script.IndexOf(";", start, StringComparison.Ordinal);
        Assert.Equal(ids, JsonSerializer.Deserialize<string[]>(script.Substring(start, end - start)));
        Assert.Contains("if (el) { el.style.visibility = 'hidden'; }", script);
    }

    [Fact]
    public void HasContent_TurnsTrueOnceAFragmentIsAppended()
    {
        var builder = new JavaScriptBuilder();
        Assert.False(builder.HasContent);

        builder.RemoveScrollbars();

        Assert.True(builder.HasContent);
        Assert.Contains("document.body.style.overflow = 'hidden';", builder.ToString());
    }
}

public class UiUtilTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "pvc-tests-" + Guid.NewGuid().ToString("N"));

    public UiUtilTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void GetImageDimensionsGdi_ReadsSizeAndThrowsOnNonImage()
    {
        string png = Path.Combine(_dir, "a.png");
        using (var bitmap = new Bitmap(7, 3))
        {
            bitmap.Save(png, ImageFormat.Png);
        }

        UiUtil.GetImageDimensionsGdi(png, out int width, out int height);

        Assert.Equal((7, 3), (width, height));

        string text = Path.Combine(_dir, "b.png");
        File.WriteAllText(text, "not an image");
        Assert.ThrowsAny<Exception>(() => UiUtil.GetImageDimensionsGdi(text, out _, out _));
    }
}
