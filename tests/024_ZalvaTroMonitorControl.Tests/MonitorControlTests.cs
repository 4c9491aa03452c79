using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using Xunit;
using ZalvaTro.MonitorControl;

/// <summary>
/// A display on the other end of the serial link: each frame written is handed to a small model
/// of the display, whose reply is read back. Mono's SerialPort cannot open a pseudo-terminal, so
/// the port is given this adapter through MonitorSerialPort.AdapterFactory.
/// </summary>
public sealed class FakeDisplay : ISerialPortAdapter
{
    private readonly Func<byte[], byte[]> _model;
    private readonly Queue<byte> _input = new Queue<byte>();
    private readonly List<byte[]> _sent = new List<byte[]>();
    /// <summary>0 answers; -1 is silent; n > 0 corrupts the n-th byte from the end of each reply.</summary>
    public volatile int Fault;

    public FakeDisplay(Func<byte[], byte[]> model) { _model = model; }
    public bool IsOpen { get; private set; }
    public void Open() { IsOpen = true; }
    public void Close() { IsOpen = false; }
    public void DiscardInBuffer() { lock (_input) _input.Clear(); }

    public void Write(byte[] data, int offset, int count)
    {
        var frame = data.Skip(offset).Take(count).ToArray();
        lock (_input)
        {
            _sent.Add(frame);
            var reply = Fault < 0 ? null : _model(frame);
            if (reply != null && Fault > 0) reply[reply.Length - Fault] ^= 0x5A;
            foreach (var b in reply ?? new byte[0]) _input.Enqueue(b);
        }
    }

    public int Read(byte[] data, int offset, int count)
    {
        lock (_input)
        {
            if (_input.Count == 0) throw new TimeoutException("The operation has timed out.");
            int n = 0;
            while (n < count && _input.Count > 0) data[offset + n++] = _input.Dequeue();
            return n;
        }
    }

    public bool Sent(string frame) { lock (_input) return _sent.Any(f => MonitorControlTests.Hex(f) == frame || MonitorControlTests.Text(f) == frame); }
}

public sealed class MonitorControlTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "mc024-" + Guid.NewGuid().ToString("N"));
    private MonitorControl _control;

    public static string Hex(byte[] b) => string.Join(" ", b.Select(x => x.ToString("X2")));
    public static string Text(byte[] b) => new string(b.Select(x => (char)x).ToArray());
    private static byte[] Bytes(string s) => s.Select(c => (byte)c).ToArray();
    private static byte[] Sum(int skip, params byte[] b) => b.Concat(new[] { (byte)b.Skip(skip).Sum(x => x) }).ToArray();

    private static byte[] NecFrame(string payload)
    {
        var f = Bytes("\x01" + "00AB" + (payload.Length + 2).ToString("X2") + "\x02" + payload + "\x03").ToList();
        f.Add(f.Skip(1).Aggregate((byte)0, (c, b) => (byte)(c ^ b)));
        f.Add(13);
        return f.ToArray();
    }

    /// <summary>Text displays: four-letter command, argument, CR; "?" queries, anything else sets.</summary>
    private static Func<byte[], byte[]> TextDisplay(Dictionary<string, string> s) => q =>
    {
        var r = Text(q);
        string cmd = r.Substring(0, 4), arg = r.Substring(4, r.Length - 5).Trim();
        if (arg != "?") s[cmd] = arg;
        return Bytes((arg != "?" ? "OK" : s.TryGetValue(cmd, out var v) ? v : "ERR") + "\r");
    };

    /// <summary>A model of each display type, on power, with the state its replies report.</summary>
    private static Func<byte[], byte[]> Model(MachineDisplayType type)
    {
        switch (type)
        {
            case MachineDisplayType.Lg:
            {
                var s = new Dictionary<char, string> { ['a'] = "01", ['f'] = "1E", ['l'] = "00", ['b'] = "90" };
                return q => { var r = Text(q); var v = r.Substring(6, 2); if (v != "FF") s[r[1]] = v; return Bytes($"{r[1]} 01 OK{s[r[1]]}x"); };
            }
            case MachineDisplayType.Nec:
            {
                var s = new Dictionary<string, string> { ["01D6"] = "0200D60000040001", ["0062"] = "0000620000640032", ["023D"] = "00003D0000010001", ["0060"] = "0000600000120003" };
                return q =>
                {
                    var msg = Text(q).Substring(8, q.Length - 11);
                    var code = msg.Substring(0, 4);
                    if (code == "C203") { s["01D6"] = "0200D6000004000" + msg[9]; return NecFrame("0000D600000" + msg[9]); }
                    if (q[4] == 'E') s[code] = s[code].Substring(0, 12) + msg.Substring(4);
                    return s.TryGetValue(code, out var v) ? NecFrame(v) : null;
                };
            }
            case MachineDisplayType.Olevia:
            {
                var s = new Dictionary<byte, byte> { [0] = 1, [3] = 10, [1] = 12 };
                return q =>
                {
                    if (q[2] == 0x90) return Sum(0, 0xBE, 5, 0x90, s[q[3]]);
                    if (q[2] == 0x27) s[0] = q[3];
                    if (q[2] == 0x26) s[1] = q[3];
                    if (q[2] == 0x25 && q[3] < 4) s[3] = (byte)(s[3] + (q[3] == 2 ? 1 : -1));
                    return new byte[] { 6 };
                };
            }
            case MachineDisplayType.PanelWorx:
            {
                var s = new Dictionary<byte, byte> { [0xFE] = 1, [0x1B] = 10, [0x01] = 0x0B };
                return q => { if (q[1] != 0x88) return new byte[] { 0xF1, s[q[4]] }; s[q[4]] = q[5]; return null; };
            }
            case MachineDisplayType.Samsung:
            {
                var s = new Dictionary<byte, byte[]> { [0x00] = new byte[] { 1, 30, 0, 0x1E, 0, 0, 0 }, [0x70] = new byte[] { 1 } };
                return q =>
                {
                    byte cmd = q[1];
                    if (q[3] > 0) s[cmd] = q.Skip(4).Take(q[3]).ToArray();
                    if (cmd == 0x11) s[0][0] = q[4];
                    return Sum(1, new byte[] { 0xAA, 0xFF, q[2], (byte)(2 + s[cmd].Length), 0x41, cmd }.Concat(s[cmd]).ToArray());
                };
            }
            case MachineDisplayType.SharpAquos: return TextDisplay(new Dictionary<string, string> { ["POWR"] = "1", ["VOLM"] = "30", ["IAVD"] = "9" });
            case MachineDisplayType.SharpPNE: return TextDisplay(new Dictionary<string, string> { ["POWR"] = "1", ["VOLM"] = "15", ["INPS"] = "3" });
            case MachineDisplayType.SharpPNEVideowall:
            {
                var s = new Dictionary<string, string> { ["POWR"] = "001", ["VOLM"] = "015", ["INPS"] = "003" };
                return q =>
                {
                    var r = Text(q);
                    string cmd = r.Substring(0, 4), arg = r.Substring(4, 3);
                    if (arg != "???" && cmd != "IDST") s[cmd] = arg;
                    var v = arg == "???" ? s[cmd] : "OK";
                    return Bytes($"{v} 1\r{v} 2\r");
                };
            }
            default:
            {
                var s = new Dictionary<string, byte> { ["POW"] = 1, ["VOL"] = 30, ["MIN"] = 9 };
                return q =>
                {
                    var cmd = Text(q).Substring(3, 3);
                    if (q[2] == 2) s[cmd] = q[6];
                    return new byte[] { 7, q[1], 0 }.Concat(Bytes(cmd)).Concat(new[] { s[cmd], (byte)8 }).ToArray();
                };
            }
        }
    }

    private FakeDisplay Open(MachineDisplayType type, Action statusChanged = null)
    {
        var display = new FakeDisplay(Model(type));
        MonitorSerialPort.AdapterFactory = port => display;
        _control = MonitorInterface.OpenMonitor("COM7", type, 1, Path.Combine(_dir, "logs"), statusChanged);
        Assert.NotNull(_control);
        return display;
    }

    private static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 150 && !condition(); i++) Thread.Sleep(100);
        Assert.True(condition());
    }

    public void Dispose()
    {
        _control?.closeMonitor();
        MonitorSerialPort.AdapterFactory = null;
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    [Theory]
    [InlineData(MachineDisplayType.Lg, 30, MonitorVideoInput.HDMI01)]
    [InlineData(MachineDisplayType.Nec, 50, MonitorVideoInput.HDMI01)]
    [InlineData(MachineDisplayType.Olevia, 40, MonitorVideoInput.HDMI01)]
    [InlineData(MachineDisplayType.PanelWorx, 10, MonitorVideoInput.HDMI01)]
    [InlineData(MachineDisplayType.Samsung, 30, MonitorVideoInput.Composite01)]
    [InlineData(MachineDisplayType.SharpAquos, 50, MonitorVideoInput.HDMI01)]
    [InlineData(MachineDisplayType.SharpPNE, 48, MonitorVideoInput.HDMI01)]
    [InlineData(MachineDisplayType.SharpPNEVideowall, 48, MonitorVideoInput.HDMI01)]
    [InlineData(MachineDisplayType.Chilin, 30, MonitorVideoInput.HDMI01)]
    public void ReadsTheDisplaysStatusFromItsReplies(MachineDisplayType type, int volume, MonitorVideoInput input)
    {
        Open(type);
        Until(() => _control.connected && _control.power && _control.volumePercent == volume && _control.monitorInput == input);
        Assert.True(_control.isInputAvailable(input));
    }

    [Theory]
    [InlineData(MachineDisplayType.Lg, "power", 0, "ka 01 00\r")]
    [InlineData(MachineDisplayType.Nec, "volume", 40, "01 30 41 30 45 30 41 02 30 30 36 32 30 30 32 38 03 7A 0D")]
    [InlineData(MachineDisplayType.Olevia, "volume", 48, "BE 05 25 02 EA")]
    [InlineData(MachineDisplayType.PanelWorx, "volume", 140, "F5 88 01 FC 1B 64")]
    [InlineData(MachineDisplayType.Samsung, "power", 0, "AA 11 01 01 00 13")]
    [InlineData(MachineDisplayType.Samsung, "input", (int)MonitorVideoInput.VGA01, "AA 14 01 01 14 2A")]
    [InlineData(MachineDisplayType.SharpAquos, "volume", 25, "VOLM15  \r")]
    [InlineData(MachineDisplayType.SharpPNE, "input", (int)MonitorVideoInput.VGA01, "INPS   4\r")]
    [InlineData(MachineDisplayType.SharpPNEVideowall, "power", 0, "POWR000+\r")]
    [InlineData(MachineDisplayType.Chilin, "input", (int)MonitorVideoInput.VGA02, "07 01 02 4D 49 4E 02 08")]
    public void SendsTheCommandAndKeepsWhatTheDisplayReports(MachineDisplayType type, string op, int value, string frame)
    {
        var display = Open(type);
        Until(() => _control.connected && _control.power);
        if (op == "power") MonitorInterface.setPower(_control, value);
        else if (op == "volume") MonitorInterface.setVolume(_control, value);
        else MonitorInterface.setMonitorInput(_control, (MonitorVideoInput)value);

        // Volume is capped at 100 before it is queued, so 140 is sent as 100.
        int expected = op == "volume" ? Math.Min(value, 100) : value;
        Until(() => display.Sent(frame) && expected ==
            (op == "power" ? (_control.power ? 1 : 0) : op == "volume" ? _control.volumePercent : (int)_control.monitorInput));
    }

    [Theory]
    [InlineData(MachineDisplayType.Lg, -1)]
    [InlineData(MachineDisplayType.Nec, 2)]
    [InlineData(MachineDisplayType.SharpPNE, -1)]
    [InlineData(MachineDisplayType.Chilin, -1)]
    public void DisplayThatStopsAnsweringOrGarblesIsMarkedDisconnected(MachineDisplayType type, int fault)
    {
        var display = Open(type);
        Until(() => _control.connected);
        display.Fault = fault;
        Until(() => !_control.connected);
    }

    [Fact]
    public void OpenMonitorGivesNullForUnknownTypeOrPortThatWillNotOpen()
    {
        Assert.Null(MonitorInterface.OpenMonitor("COM7", MachineDisplayType.Generic, 1, _dir, null));

        MonitorSerialPort.AdapterFactory = port => throw new IOException("no such port " + port.portName);
        Assert.Null(MonitorInterface.OpenMonitor("COM7", MachineDisplayType.Chilin, 1, _dir, null));
    }

    [Fact]
    public void SerialTrafficIsWrittenToTheDataLogAsHex()
    {
        Open(MachineDisplayType.Chilin);
        Until(() => Directory.GetFiles(_dir, "*MonitorRS232*.txt", SearchOption.AllDirectories).Any(f =>
        {
            try { return File.ReadAllText(f).Contains(" -> 07 01 01 50 4F 57 08 ") && File.ReadAllText(f).Contains(" <- 01 00 50 4F 57 01 08 "); }
            catch (IOException) { return false; }
        }));
    }

    [Fact]
    public void SettersCalledInABurstAreQueuedWithoutThrowing()
    {
        Open(MachineDisplayType.Chilin);
        for (int i = 0; i < 150; i++) MonitorInterface.setVolume(_control, i % 100);
    }

    [Fact]
    public void StatusChangeReachesTheCallbackWhileTheMonitorRuns()
    {
        var changed = new ManualResetEventSlim();
        Open(MachineDisplayType.Chilin, changed.Set);
        Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
    }
}
