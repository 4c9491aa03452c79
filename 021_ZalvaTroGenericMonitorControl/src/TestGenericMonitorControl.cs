namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// The monitor control the player uses when the UseTestMonitorControl app setting is given:
    /// it talks over the named-pipe adapter as a client, to a pipe server standing in for the
    /// display, instead of over a serial port.
    /// </summary>
    public class TestGenericMonitorControl : GenericMonitorControl
    {
        public TestGenericMonitorControl() : base(new NamedPipeSerialPortAdapter(false)) { }
    }
}
