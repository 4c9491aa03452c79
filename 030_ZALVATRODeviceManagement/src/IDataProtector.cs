namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Protects secrets kept on the device (the client certificate's password) before they are stored,
/// and reverses it when they are read back. The player service supplies a DPAPI implementation.
/// </summary>
public interface IDataProtector
{
    string Protect(string data);

    string Unprotect(string data);
}
