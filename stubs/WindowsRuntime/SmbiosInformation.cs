// Stand-in for the Windows Runtime's Windows.System.Profile.SystemManufacturers.SmbiosInformation,
// which no registry serves for net48: it reads the SMBIOS serial number the OS exposes.
namespace Windows.System.Profile.SystemManufacturers
{
    public static class SmbiosInformation
    {
        private const string SerialNumberFile = "/sys/class/dmi/id/product_serial";

        public static string SerialNumber
        {
            get
            {
                try
                {
                    return global::System.IO.File.ReadAllText(SerialNumberFile).Trim();
                }
                catch (global::System.Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
