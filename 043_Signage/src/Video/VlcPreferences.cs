/*
 * Reads a VLC preferences file when constructed and keeps only the aspect-ratio value. By default
 * the file is vlcrc in the vlc folder under the user's application data. Lines are name=value
 * pairs. Empty lines and lines starting with # are skipped, the name match ignores case, and the
 * last matching line wins.
 */
using System;
using System.IO;

namespace Signage.Video
{
    public class VlcPreferences
    {
        private const string InstallationDirectory = "vlc";
        private const string PrefsFileName = "vlcrc";
        private const char CommentPrefix = '#';
        private const string AspectRatioName = "aspect-ratio";

        private string _aspectRatio;

        public VlcPreferences()
            : this( Path.Combine( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), InstallationDirectory ), PrefsFileName ) )
        {
        }

        public VlcPreferences( string path )
        {
            // File.OpenText throws if the file cannot be opened, so construction fails rather than
            // returning empty preferences.
            using( StreamReader reader = File.OpenText( path ) )
            {
                string line;
                while( ( line = reader.ReadLine() ) != null )
                {
                    if( line.Length == 0 )
                    {
                        continue;
                    }
                    if( line[ 0 ] == CommentPrefix )
                    {
                        continue;
                    }

                    string name, value;
                    if( !this.TryParse( line, out name, out value ) )
                    {
                        continue;
                    }

                    if( name.Equals( AspectRatioName, StringComparison.OrdinalIgnoreCase ) )
                    {
                        _aspectRatio = value;
                    }
                }
            }
        }

        public string AspectRatio
        {
            get { return _aspectRatio; }
        }

        /// <summary>
        /// Splits at the first '=', so the value may itself contain '='. "aspect-ratio=16:9" gives
        /// the value "16:9", and "aspect-ratio=" gives an empty value. Neither part is trimmed.
        /// </summary>
        private bool TryParse( string line, out string name, out string value )
        {
            name = value = null;

            if( string.IsNullOrWhiteSpace( line ) )
            {
                return false;
            }

            int firstEq = line.IndexOf( '=' );
            if( firstEq < 0 )
            {
                return false;
            }

            name = line.Substring( 0, firstEq );
            value = ( firstEq < ( line.Length - 1 ) ) ? line.Substring( firstEq + 1 ) : string.Empty;

            return true;
        }
    }
}
