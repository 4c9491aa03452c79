/*
 * Exposes the machine's SMBIOS serial number through the Windows Runtime system profile API.
 */
namespace ZALVATRO.Smbios
{
    public static class Information
    {
        public static string SerialNumber 
        {
            // Queried anew on every read; nothing is cached here.
            get =>
                Windows.System.Profile.SystemManufacturers.SmbiosInformation.SerialNumber;
        }
    }
}
