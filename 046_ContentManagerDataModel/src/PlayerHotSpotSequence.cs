using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ContentManager.DataModel
{
	public class PlayerHotSpotSequence : ICloneable
	{
		public PlayerHotSpotSequence()
		{
		}

		public PlayerHotSpotShape[] Spots { get; set; }
		public string AccessCode { get; set; }
		public string Script { get; set; }

		/// <summary>
		/// Determine whether this container contains the given sequence of spots, in order.
		/// </summary>
		public bool Contains(IEnumerable<PlayerHotSpotShape> spots)
		{
			return Contains(Spots, spots);
		}

		/// <summary>
		/// Determine whether this container is contained by the given sequence of spots, in order.
		/// </summary>
		public bool IsContainedBy(IEnumerable<PlayerHotSpotShape> spots)
		{
			return Contains(spots, Spots);
		}

		/// <summary>
		/// Determine whether the container contains the given spots, in order. A null or empty spots
		/// collection is considered to be contained by any non-null, non-empty container.
		/// </summary>
		public static bool Contains(IEnumerable<PlayerHotSpotShape> container, IEnumerable<PlayerHotSpotShape> spots)
		{
			if (container is null || !container.Any())
			{
				return false;
			}
			if (spots is null || !spots.Any())
			{
				return true;
			}
			// These Count and ElementAt calls re-enumerate the inputs, so they must be collections
			// that can be read more than once.
			if (spots.Count() > container.Count())
			{
				return false;
			}

			for (var i = 0; i < spots.Count(); ++i)
			{
				var containerSpot = container.ElementAt(i);
				var spot = spots.ElementAt(i);
				if (!PlayerHotSpotShape.Intersects(containerSpot, spot))
				{
					return false;
				}
			}
			return true;
		}


		public override bool Equals(object obj)
		{
			var rhs = obj as PlayerHotSpotSequence;
			if (rhs is null)
			{
				return false;
			}

			if (!string.Equals(Script, rhs.Script))
			{
				return false;
			}

			if (!string.Equals(AccessCode, rhs.AccessCode))
			{
				return false;
			}

			// Null spots equal only null spots; an empty array is not the same as null.
			return Spots is null && rhs.Spots is null
				|| Spots is not null && rhs.Spots is not null && Spots.SequenceEqual(rhs.Spots);
		}

		public override int GetHashCode()
		{
			return ZalvaTro.Base.HashHelper.GetHashCode(Spots is null ? 0 : ZalvaTro.Base.HashHelper.GetHashCode<PlayerHotSpotShape>(Spots), AccessCode, Script);
		}

		/// <summary>
		/// Returns a description of the spots and the script, such as "Upper-left, right: (no action)"
		/// </summary>
		public override string ToString()
		{
			return HotSpotToString(Spots, Script);
		}

		public static string HotSpotToString(IEnumerable<PlayerHotSpotShape> spots, string script)
		{
			var spotsText = spots is null || !spots.Any() ? "(no spots)" : string.Join(", ", spots);

			// Get a snippet of the script without line breaks.
			string scriptText;
			// Display only the first nonempty line.
			var lines = (script ?? "").Split(new char[] { '\r', '\n' })
				.Where((line) => !string.IsNullOrWhiteSpace(line));
			if (lines.Any())
			{
				scriptText = lines.First().Trim();
				if (lines.Count() > 1)
				{
					scriptText += " plus " + (lines.Count()-1) + " more";
				}
			}
			else
			{
				scriptText = "(no action)";
			}

			return spotsText + ": " + scriptText.Trim();
		}

		public object Clone()
		{
			var clone = new PlayerHotSpotSequence
			{
				AccessCode = AccessCode,
				Script = Script
			};
			if (Spots is not null)
			{
				// Each shape is cloned, so changing the copy leaves this sequence's spots
				// untouched.
				clone.Spots = Spots.Select((s) => (PlayerHotSpotShape)s.Clone()).ToArray();
			}
			return clone;
		}
	}
}
