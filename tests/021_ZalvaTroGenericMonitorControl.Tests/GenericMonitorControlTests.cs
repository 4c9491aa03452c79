using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using Xunit;
using ZalvaTro.Base;
using ZalvaTro.GenericMonitorControl;

/// <summary>
/// A display on the other end of the serial link, answering the protocol of the config below:
/// query AA 12 ID 00 CK, set AA 12 ID 01 VV CK, reply AA FF ID OK 12 VV CK, where CK is the
/// byte sum (or XOR) of everything between AA and CK. Mono's SerialPort cannot open a
/// pseudo-terminal (its RTS ioctl fails), so the control is handed this adapter instead.
/// </summary>
public class FakeDisplay : ISerialPortAdapter
{
    public bool Xor, Silent, Nak, BadChecksum;
    public byte Volume;
    public string PortName;
    public int Baud;
    public readonly List<string> Received = new List<string>();
    private readonly Queue<byte> _reply = new Queue<byte>();

    public bool Initialize(string portName, int baud, int dataBitsCount, Parity parity, StopBits stopBits, int readTimeout, int writeTimeout, int readWait)
    {
        PortName = portName;
        Baud = baud;
        return true;
    }

    public bool Write(byte[] data, int offset, int len)
    {
        var frame = data.Skip(offset).Take(len).ToArray();
        Received.Add(BitConverter.ToString(frame).Replace('-', ' '));
        if (Silent || frame[0] != 0xAA || frame[frame.Length - 1] != Check(frame.Skip(1).Take(frame.Length - 2)))
        {
            return true;
        }
        if (frame[3] == 1)
        {
            Volume = frame[4];
        }
        if (frame[3] == 2)
        {
            // A step (01 up, FF down) has no reply.
            Volume = (byte)(Volume + (sbyte)frame[4]);
            return true;
        }
        var body = new byte[] { 0xFF, frame[2], (byte)(Nak ? 0x4E : 0x41), 0x12, Volume };
        _reply.Enqueue(0xAA);
        foreach (var b in body) _reply.Enqueue(b);
        _reply.Enqueue((byte)(Check(body) + (BadChecksum ? 1 : 0)));
        return true;
    }

    public int Read(byte[] data, int offset, int len)
    {
        int n = 0;
        while (n < len && _reply.Count > 0) data[offset + n++] = _reply.Dequeue();
        return n;
    }

    public byte Check(IEnumerable<byte> bytes) => bytes.Aggregate((byte)0, (c, b) => Xor ? (byte)(c ^ b) : (byte)(c + b));

    public void Dispose() { }
}

public class GenericMonitorControlTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "gmc-" + Guid.NewGuid().ToString("N"));

    public GenericMonitorControlTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    private static string ConfigXml(string scheme, string volumeEncoding = "characterMapping=\"10is0A\" min=\"0\" max=\"100\"") => $@"<Monitor>
  <baud>19200</baud>
  <readTimeout>100</readTimeout>
  <successSubString>41</successSubString>
  <failSubString>4E</failSubString>
  <encodeIDAsAscii>false</encodeIDAsAscii>
  <checkSumComputationScheme>{scheme}</checkSumComputationScheme>
  <SOH>AA</SOH>
  <valueFormatting alignment=""right"" paddingByte=""00"" />
  <Commands>
    <Command name=""Volume"" maxAttempts=""2"">
      <QuerySkeleton checksumEndpoints=""1,-2"">[ST] 12 [ID] 00 [CK]</QuerySkeleton>
      <QueryRespSkeleton checksumEndpoints=""1,-2"">[ST] FF [ID] [OK] 12 [V0] [CK]</QueryRespSkeleton>
      <SetSkeleton checksumEndpoints=""1,-2"">[ST] 12 [ID] 01 [V0] [CK]</SetSkeleton>
      <SetRespSkeleton checksumEndpoints=""1,-2"">[ST] FF [ID] [OK] 12 [V0] [CK]</SetRespSkeleton>
      <Settings>
        <Setting name=""volume"" placeHolder=""V0""><ValuesEncoding type=""continuous"" {volumeEncoding} /></Setting>
      </Settings>
    </Command>
    <Command name=""Level"" reachTargetValueBy=""seriesOfUpOrDownMessages"" maxAttempts=""2"">
      <QuerySkeleton checksumEndpoints=""1,-2"">[ST] 12 [ID] 00 [CK]</QuerySkeleton>
      <QueryRespSkeleton checksumEndpoints=""1,-2"">[ST] FF [ID] [OK] 12 [V0] [CK]</QueryRespSkeleton>
      <SetSkeleton checksumEndpoints=""1,-2"">[ST] 12 [ID] 02 [V1] [CK]</SetSkeleton>
      <Settings>
        <Setting name=""level"" placeHolder=""V0""><ValuesEncoding type=""continuous"" characterMapping=""10is0A"" min=""0"" max=""100"" /></Setting>
        <Setting name=""step"" placeHolder=""V1"">
          <ValuesEncoding type=""discrete""><Mapping name=""UP"" hexString=""01"" /><Mapping name=""DOWN"" hexString=""FF"" /></ValuesEncoding>
        </Setting>
      </Settings>
    </Command>
    <Command name=""Power"">
      <SetSkeleton checksumEndpoints=""1,-2"">[ST] 11 [ID] 01 [V0] [CK]</SetSkeleton>
      <Settings>
        <Setting name=""power"" placeHolder=""V0"">
          <ValuesEncoding type=""discrete""><Mapping name=""ON"" hexString=""01"" /><Mapping name=""OFF"" hexString=""00"" /></ValuesEncoding>
        </Setting>
      </Settings>
    </Command>
  </Commands>
  <SettingToCommandMappings>
    <Mapping settingName=""volume"" commandName=""Volume"" />
    <Mapping settingName=""power"" commandName=""Power"" />
    <Mapping settingName=""level"" commandName=""Level"" />
  </SettingToCommandMappings>
  <Events><Event name=""OnStart""><SettingsToSet><Setting setting=""volume"" value=""20"" /></SettingsToSet></Event></Events>
</Monitor>";

    private (GenericMonitorControl control, FakeDisplay display) Open(string scheme = "SUM", bool runOnStart = false)
    {
        var path = Path.Combine(_dir, "monitor.xml");
        File.WriteAllText(path, ConfigXml(scheme));
        var display = new FakeDisplay { Xor = scheme == "XOR" };
        var control = new GenericMonitorControl(display);
        Assert.True(runOnStart
            ? control.Initialize(new List<uint> { 1 }, "ttyS9", path)
            : control.Initialize(new List<uint> { 1 }, "ttyS9", path, false));
        return (control, display);
    }

    private static GenericMonitorControlConfig Config(string scheme, string volumeEncoding)
    {
        var config = new GenericMonitorControlConfig();
        config.ReadConfiguration(new MemoryStream(Encoding.UTF8.GetBytes(ConfigXml(scheme, volumeEncoding))));
        return config;
    }

    [Fact]
    public void SetsAndQueriesVolumeOverTheSerialLink()
    {
        var (control, display) = Open(runOnStart: true);
        Assert.Equal(("ttyS9", 19200), (display.PortName, display.Baud));
        // OnStart set volume 20 (0x14), then queried it back to verify.
        Assert.Equal(new[] { "AA 12 01 01 14 28", "AA 12 01 00 13" }, display.Received);
        Assert.Equal(0x14, display.Volume);

        Assert.True(control.SetSettingValueForDisplays("volume", "30"));
        Assert.Equal(0x1E, display.Volume);
        Assert.Equal("AA 12 01 01 1E 32", display.Received[2]);

        display.Volume = 64;
        IGenericMonitorControl asInterface = control;
        Assert.Equal("64", asInterface.GetCurrentSettingValue("volume"));
    }

    [Fact]
    public void SetWithoutQuerySkeletonIsAcceptedWhenTheDisplayAnswers()
    {
        var (control, display) = Open();
        Assert.True(control.SetSettingValueForDisplays("power", "ON"));
        Assert.Equal(new[] { "AA 11 01 01 01 14" }, display.Received);
        Assert.False(control.SetSettingValueForDisplays("brightness", "10"));
    }

    [Theory]
    [InlineData("SUM", "AA 12 01 01 1E 32")]
    [InlineData("XOR", "AA 12 01 01 1E 0C")]
    public void ChecksumSchemeFillsTheCheckByte(string scheme, string expected)
    {
        var (control, _) = Open(scheme);
        var command = control.MonitorControlConfig.MonitorCommands["Volume"];
        var value = GenericMonitorControl.GenerateDataSlotValueForContinuousData("30", command.DataSlots[0], (ValueEncodingContinuous)command.DataSlots[0].ValuesEncoding);
        var message = control.GenerateMessageBytes(control.MonitorControlConfig.CheckSumComputationScheme, 1, new List<DataSlotValue> { value }, command.MessageSkeletonsDict["SetSkeleton"]);
        Assert.Equal(expected, Utilities.GetHexAsciiStringFromByteArray(message.Bytes));
    }

    [Theory]
    // reply, checksum, success, start byte, volume read (null: no value)
    [InlineData("AA FF 01 41 12 1E 71", Check.Valid, Check.Valid, Check.Valid, "30")]
    [InlineData("AA FF 01 41 12 1E 72", Check.Invalid, Check.Valid, Check.Valid, "30")]
    [InlineData("AA FF 01 4E 12 1E 7E", Check.Valid, Check.Invalid, Check.Valid, "30")]
    [InlineData("AB FF 01 41 12 1E 71", Check.Valid, Check.Valid, Check.Invalid, "30")]
    [InlineData("AA FF 01 41 12 71", Check.ParseFailure, Check.ParseFailure, Check.ParseFailure, null)]
    public void ParsesDisplayReplies(string reply, Check checksum, Check success, Check soh, string volume)
    {
        var (control, _) = Open();
        var command = control.MonitorControlConfig.MonitorCommands["Volume"];
        var bytes = Utilities.ConvertHexStringToBytes(reply, out _);
        var exchange = control.ParseExchange("", bytes, command, command.MessageSkeletonsDict["QueryRespSkeleton"], "QueryRespSkeleton", new Dictionary<string, string>(), "");
        Assert.Equal((checksum, success, soh), (exchange.CheckSum.Check, exchange.Success.Check, exchange.Soh.Check));
        Assert.Equal(volume, exchange.SettingValuePairsReceived.TryGetValue("volume", out var v) ? v : null);
        Assert.Equal(volume == null, exchange.OtherErrorMessages.Any());
    }

    [Theory]
    [InlineData("10is0A", 0, 100, "10", "0A", "10")]
    [InlineData("10is3130", 0, 100, "10", "31 30", "10")]
    [InlineData("10is3041", 0, 100, "10", "30 41", "10")]
    [InlineData("10is0A", 0, 64, "50", "20", "50")]
    [InlineData("10is0A", 0, 64, "1", "01", "2")]
    [InlineData("10is3130", 10, 20, "250", "32 30", "100")]
    public void ContinuousValuesAreScaledAndEncoded(string mapping, int min, int max, string target, string bytes, string approximated)
    {
        var config = Config("SUM", $"characterMapping=\"{mapping}\" min=\"{min}\" max=\"{max}\"");
        var slot = config.MonitorCommands["Volume"].DataSlots[0];
        var value = GenericMonitorControl.GenerateDataSlotValueForContinuousData(target, slot, (ValueEncodingContinuous)slot.ValuesEncoding);
        Assert.Equal((bytes, approximated), (Utilities.GetHexAsciiStringFromByteArray(value.ValueBytes), value.TargetValueApproximated));
    }

    [Fact]
    public void DiscreteAndTextValuesAreEncoded()
    {
        var slot = Config("SUM", "characterMapping=\"10is0A\" min=\"0\" max=\"100\"").MonitorCommands["Power"].DataSlots[0];
        var encoding = (ValueEncodingDiscrete)slot.ValuesEncoding;
        Assert.Equal(new byte[] { 1 }, GenericMonitorControl.GenerateDataSlotValueForDiscreteData("power", "ON", slot, encoding).ValueBytes);
        Assert.Contains("BLUE", GenericMonitorControl.GenerateDataSlotValueForDiscreteData("power", "BLUE", slot, encoding).GenerationError);
        Assert.Equal(new byte[] { 0x41, 0x42 }, GenericMonitorControl.GenerateDataSlotValueForTextData("AB", slot).ValueBytes);
        Assert.Throws<Exception>(() => Config("CRC", "characterMapping=\"10is0A\" min=\"0\" max=\"100\""));
    }

    [Fact]
    public void SeriesSetSendsEachStepOnce()
    {
        var (control, display) = Open();
        display.Volume = 5;
        Assert.True(control.SetSettingValueForDisplays("level", "8"));
        Assert.Equal(8, display.Volume);
    }

    [Fact]
    public void InitializeReportsASerialPortThatCannotOpen()
    {
        var path = Path.Combine(_dir, "monitor.xml");
        File.WriteAllText(path, ConfigXml("SUM"));
        using var control = new GenericMonitorControl();
        Assert.False(control.Initialize(new List<uint> { 1 }, Path.Combine(_dir, "ttyMissing"), path, false));
    }

    [Theory]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    [InlineData(false, false, true)]
    public void SetIsJudgedByTheQueryThatFollowsIt(bool silent, bool nak, bool badChecksum)
    {
        var (control, display) = Open();
        display.Silent = silent;
        display.Nak = nak;
        display.BadChecksum = badChecksum;
        display.Volume = 5;
        display.Received.Clear();
        bool result = control.SetSettingValueForDisplays("volume", "30");
        if (silent)
        {
            Assert.False(result);
            Assert.Equal("", control.GetCurrentSettingValue("volume", LogLevel.Warn));
            // Two set attempts, each followed by two query attempts, then two more queries.
            Assert.Equal(8, display.Received.Count);
        }
        else
        {
            // The display applied the value; a NAK or bad checksum does not stop the query proving it.
            Assert.True(result);
            Assert.Equal("30", control.GetCurrentSettingValue("volume", LogLevel.Warn));
        }
    }
}
