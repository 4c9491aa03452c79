/*
 * Turns a byte array into a lowercase hex string, two characters per byte, so { 0x0A, 0xFF }
 * becomes "0aff".
 */
using System.Text;

namespace ZalvaTro.DriveClient
{
    public static class ByteArrayHexExtension
    {        
        public static string ToHex(this byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);

            for (int i = 0; i < bytes.Length; i++)
            {
                hex.Append(bytes[i].ToString("x2"));
            }
            return hex.ToString();
        }
    }
}
