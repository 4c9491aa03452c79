using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Byte and text helpers shared by the drivers and the logs: one byte per character,
    /// ASCII hex digits, packed structures to and from byte arrays, and log pruning.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// One byte per character (the low 8 bits), the form the serial protocols and logs use.
        /// </summary>
        public static byte[] stringToByteArray(string a_str)
        {
            if (string.IsNullOrEmpty(a_str))
                return new byte[0];

            byte[] bytes = new byte[a_str.Length];
            for (int i = 0; i < a_str.Length; i++)
                bytes[i] = (byte)a_str[i];
            return bytes;
        }

        /// <summary>
        /// One character per byte, the reverse of stringToByteArray.
        /// </summary>
        public static string getStringFromByteArray(byte[] a_data)
        {
            if (a_data == null)
                return string.Empty;

            char[] chars = new char[a_data.Length];
            for (int i = 0; i < a_data.Length; i++)
                chars[i] = (char)a_data[i];
            return new string(chars);
        }

        /// <summary>
        /// Value of one ASCII hex digit (either case); a character that is not a hex digit counts
        /// as 0.
        /// </summary>
        public static int hexValue(char a_digit)
        {
            if (a_digit >= '0' && a_digit <= '9')
                return a_digit - '0';
            if (a_digit >= 'A' && a_digit <= 'F')
                return a_digit - 'A' + 10;
            if (a_digit >= 'a' && a_digit <= 'f')
                return a_digit - 'a' + 10;
            return 0;
        }

        /// <summary>
        /// Builds a structure from the bytes at a_offset. Bytes missing past the end of the array
        /// are taken as zero.
        /// </summary>
        public static T loadStructFromArray<T>(byte[] a_data, int a_offset)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] buffer = new byte[size];
            Array.Copy(a_data, a_offset, buffer, 0, Math.Max(0, Math.Min(size, a_data.Length - a_offset)));

            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// The packed bytes of a structure, Marshal.SizeOf(T) long.
        /// </summary>
        public static byte[] loadArrayFromStruct<T>(T a_data)
        {
            byte[] buffer = new byte[Marshal.SizeOf(typeof(T))];

            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(a_data, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return buffer;
        }

        /// <summary>
        /// Deletes the logs named a_prefix...a_ext in a_dir that were last written more than
        /// a_daysToKeep days ago. A missing directory or a file in use is skipped.
        /// </summary>
        public static void cleanDir(string a_dir, string a_prefix, string a_ext, int a_daysToKeep)
        {
            if (!Directory.Exists(a_dir))
                return;

            DateTime oldest = DateTime.Now.Date.AddDays(-a_daysToKeep);
            foreach (string file in Directory.GetFiles(a_dir, a_prefix + "*" + a_ext))
            {
                try
                {
                    if (File.GetLastWriteTime(file) < oldest)
                        File.Delete(file);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Baud rates the drivers pass to the MonitorControl constructor.
    /// </summary>
    public enum baud
    {
        baud_9600 = 9600,
    }

    /// <summary>
    /// Data bits per character the drivers pass to the MonitorControl constructor.
    /// </summary>
    public enum dataBits
    {
        bits_8 = 8,
    }
}
