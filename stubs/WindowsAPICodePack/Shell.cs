// Stand-in for Microsoft.WindowsAPICodePack.Shell (ShellObject, its property store, SystemProperties), which no
// registry serves. Called members only, written from LiveDataPlayerView. No Windows shell exists here: a path that
// exists opens, a missing one throws ShellException as the shell does, and every property reads back without a value.
using System;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private ShellObject(string parsingName)
        {
            ParsingName = parsingName;
            Properties = new ShellProperties();
        }

        public string ParsingName { get; }

        public ShellProperties Properties { get; }

        public static ShellObject FromParsingName(string parsingName)
        {
            if (!File.Exists(parsingName) && !Directory.Exists(parsingName))
                throw new ShellException("The shell could not parse the name: " + parsingName);
            return new ShellObject(parsingName);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>What the shell throws when it can't open a name.</summary>
    public class ShellException : Exception
    {
        public ShellException(string message) : base(message)
        {
        }
    }

    public class ShellProperties
    {
        public IShellProperty GetProperty(PropertyKey key)
        {
            return new ShellProperty(key);
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public struct PropertyKey
    {
        public PropertyKey(Guid formatId, int propertyId)
        {
            FormatId = formatId;
            PropertyId = propertyId;
        }

        public Guid FormatId { get; }
        public int PropertyId { get; }
    }

    public interface IShellProperty
    {
        PropertyKey PropertyKey { get; }
        object ValueAsObject { get; }
    }

    internal class ShellProperty : IShellProperty
    {
        public ShellProperty(PropertyKey key)
        {
            PropertyKey = key;
        }

        public PropertyKey PropertyKey { get; }

        /// <summary>No shell property store here, so there is never a value.</summary>
        public object ValueAsObject => null;
    }

    public static class SystemProperties
    {
        public static class System
        {
            public static class Media
            {
                /// <summary>System.Media.Duration: 100 ns units.</summary>
                public static PropertyKey Duration => new PropertyKey(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 3);
            }
        }
    }
}
