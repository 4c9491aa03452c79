using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;
using static Logging;

namespace ZalvaTro.Wayfinding
{

	/// <summary>
	/// Container for an individual route-point with position, direction traveled,
	/// and information about where route edge was arrived at this point.
	/// </summary>
	public class RoutePoint : IGraphKey
	{

		public readonly MapLocation Location;
		
		/// <summary>
		/// Should be "true" if this point represents data extracted from a "forward" segment,
		/// or "false" if this point represents data extracted from a "backward" segment.
		/// Remaining code in RouteFinder and RouteBuilder assumes that polarity.
		/// </summary>
		public readonly bool IsForward;

		/// <summary>
		/// Denotes whether this route was arrived at by passing through this point; otherwise we just
		/// created a breadcrumb here.
		/// </summary>
		public readonly bool IsVertex;
		
		/// <summary>
		/// Name of the path from the segment that spawned this route.
		/// </summary>
		public readonly string PathName;

		public RoutePoint( MapLocation location, bool isForward, bool isVertex, string pathName )
		{
			Location = location;
			IsForward = isForward;
			IsVertex = isVertex;
			PathName = pathName;
			// Breadcrumbs are parsed once here from Location.Variables. If Location has no
			// Variables the list stays null, so Breadcrumbs can return null.
			_breadcrumbs = CalculateBreadcrumbs();
		}

		public IEnumerable<Breadcrumb> Breadcrumbs
		{
			get { return _breadcrumbs; }
		}
		private readonly List<Breadcrumb> _breadcrumbs;

		#region IRoutePoint Members

		public override bool Equals( object obj )
		{
			if( ReferenceEquals( this, obj ) )
			{
				return true;
			}

			RoutePoint other = obj as RoutePoint;

			// IsVertex is left out of equality and hashing, so points differing only in that flag
			// count as equal.
			return	other != null &&
					Location.Equals( other.Location ) &&
					IsForward == other.IsForward &&
					string.Equals( PathName, other.PathName );
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode( Location, IsForward, PathName );
		}

		#endregion
		
		public override string ToString()
		{
			return Location + "[" + (IsForward ? ForwardToken : BackwardToken) + "]";
		}

		public int FloorIndex
		{
			get { return Location.FloorIndex; }
		}

		public string Zone
		{
			get { return Location.Zone; }
		}

		private List<Breadcrumb> CalculateBreadcrumbs()
		{
			if( Location.Variables == null )
			{
				return null;
			}
			
			List<Breadcrumb> breadcrumbs = new List<Breadcrumb>();
			foreach( KeyValuePair<string,string> kv in Location.Variables )
			{
				// A key with no comma is a directional label. A key with three comma-separated
				// parts is name, from and to of an intersection label. Any other count is logged
				// and skipped.
				string[] names = kv.Key.Split( new[]{IntersectionNameSeparator}, System.StringSplitOptions.None );
				if( names.Length == 1 )
				{
					ParseDirectionalBreadcrumb( kv.Key, kv.Value, breadcrumbs );
				}
				else if( names.Length == 3 )
				{
					string name = names[0];
					string from = names[1];
					string to = names[2];
					ParseIntersectionBreadcrumb( name, from, to, kv.Value, breadcrumbs );
				}
				else
				{
					Logger.Warn( "Could not parse breadcrumb name \"" + kv.Key + "\". Ignoring." );
				}
			}
			return breadcrumbs;
		}

		private static void ParseDirectionalBreadcrumb( string nameToken, string value, List<Breadcrumb> breadcrumbs )
		{
			string name;
			BreadcrumbDirection dir;
			ParseDirectionalBreadcrumbToken( nameToken, out name, out dir );
			// Labels sharing a name merge into one Breadcrumb, each key setting one direction or
			// intersection value on it.
			Breadcrumb breadcrumb = FindOrCreateBreadcrumb( name, breadcrumbs );

			breadcrumb.SetDirectionalValue( dir, value );
		}

		private static void ParseIntersectionBreadcrumb( string name, string fromToken, string toToken, string value, List<Breadcrumb> breadcrumbs )
		{
			name = name.Trim();
			string from;
			BreadcrumbDirection fromDir;
			ParseDirectionalBreadcrumbToken( fromToken, out from, out fromDir );
			string to;
			BreadcrumbDirection toDir;
			ParseDirectionalBreadcrumbToken( toToken, out to, out toDir );
			Breadcrumb breadcrumb = FindOrCreateBreadcrumb( name, breadcrumbs );

			breadcrumb.SetIntersectionValue( from, fromDir, to, toDir, value );
		}

		private static void ParseDirectionalBreadcrumbToken( string token, out string name, out BreadcrumbDirection dir )
		{
			name = token.Trim();
			// A trailing "+" marks forward and "-" marks backward, with trimming before and after.
			// Example: " Exit + " gives name "Exit", direction Forward. No suffix gives Default.
			if( name.EndsWith( ForwardToken ) )
			{
				name = name.Substring( 0, name.Length - ForwardToken.Length ).Trim();
				dir = BreadcrumbDirection.Forward;
			}
			else if( name.EndsWith( BackwardToken ) )
			{
				name = name.Substring( 0, name.Length - BackwardToken.Length ).Trim();
				dir = BreadcrumbDirection.Backward;
			}
			else
			{
				dir = BreadcrumbDirection.Default;
			}
		}

		public const string IntersectionNameSeparator = ",";
		public const string ForwardToken = "+";
		public const string BackwardToken = "-";

		private static Breadcrumb FindOrCreateBreadcrumb( string name, List<Breadcrumb> breadcrumbs )
		{
			Breadcrumb breadcrumb = breadcrumbs.FirstOrDefault( x => x.Name == name );
			if( breadcrumb == null )
			{
				breadcrumb = new Breadcrumb( name );
				breadcrumbs.Add( breadcrumb );
			}
			return breadcrumb;
		}
	}

}
