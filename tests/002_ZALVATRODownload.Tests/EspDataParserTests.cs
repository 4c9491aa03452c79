using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Parsers;
using Xunit;

/// <summary>
/// The ESP feed parser on a host whose culture is not US English.
/// </summary>
public class EspDataParserTests
{
    static EspDataParserTests() => TestDownloadService.EnsureRegistered();

    [Fact]
    public async Task OvernightEventOnAnotherDay_KeepsItsHoursUnderAGermanCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            string text = "Room\tFunctStartDate\tFunctStartTime\tFunctEndTime\nHall\t6/1/2020\t10:00 PM\t1:00 AM\n";
            var rows = await new DataParserFactory().Create(new EspDataFormat(), new BasicContext(), null)
                .ParsedDataFromStreamAsync(new MemoryStream(Encoding.UTF8.GetBytes(text)));

            Event row = Assert.Single(rows);
            Assert.Equal(new DateTime(2020, 6, 1, 22, 0, 0), DateTime.Parse(row.Value("FunctStartTime"), CultureInfo.InvariantCulture));
            Assert.Equal(new DateTime(2020, 6, 2, 1, 0, 0), DateTime.Parse(row.Value("FunctEndTime"), CultureInfo.InvariantCulture));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
