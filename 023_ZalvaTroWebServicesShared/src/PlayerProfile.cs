using ZalvaTro.Base;
using System;
using System.Collections.Generic;

namespace ZalvaTro.WebServicesShared
{
	/// <summary>
	/// Equality compares Name, PublicId, TimeZoneId, PlayerPlatformId and the device profiles, but
	/// not DatabaseId.
	/// </summary>
	public class PlayerProfile
	{
		public PlayerProfile()
		{
			// Guid.Empty is already the default, so this only states the initial value.
			PublicId = Guid.Empty;
		}

		public int DatabaseId { get; set; }

		public Guid PublicId { get; set; }

		public string Name { get; set; }

		public string TimeZoneId { get; set; }

		public int PlayerPlatformId { get; set; }

		public List<ProfileData> DeviceProfiles { get; set; }

		public override bool Equals(object obj)
		{
			var otherPlayerProfile = obj as PlayerProfile;

			if (otherPlayerProfile == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}

			if (Name == otherPlayerProfile.Name && PublicId.Equals(otherPlayerProfile.PublicId) && TimeZoneId == otherPlayerProfile.TimeZoneId && PlayerPlatformId == otherPlayerProfile.PlayerPlatformId && PlayerProfilesMatch(DeviceProfiles, otherPlayerProfile.DeviceProfiles))
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Hashes the same fields that Equals compares.
			return HashHelper.GetHashCode(HashHelper.GetHashCode(DeviceProfiles), Name, PublicId, TimeZoneId, PlayerPlatformId);
		}

		/// <summary>
		/// Two lists match when both are null, or when they hold equal profiles keyed by
		/// ProfileName, in any order.
		/// </summary>
		static bool PlayerProfilesMatch(IList<ProfileData> mine, IList<ProfileData> theirs)
		{
			var matchResult = true;

			// If one is null, but not both
			if ((mine == null && theirs != null) || (mine != null && theirs == null))
			{
				matchResult = false;
			}

			// If both are set and not the same list
			if (matchResult && mine != null && !object.ReferenceEquals(mine, theirs))
			{
				// Copy to dictionary for easier matching
				var theirsDict = new Dictionary<string, ProfileData>();

				foreach (var otherPlayerProfileData in theirs)
				{
					// Duplicate profile names in the other list make Add throw ArgumentException.
					theirsDict.Add(otherPlayerProfileData.ProfileName, otherPlayerProfileData);
				}

				foreach (var playerProfileData in mine)
				{
					// See if the other list contains this profile by name
					var exists = theirsDict.ContainsKey(playerProfileData.ProfileName);

					// That profile exists, see if it's the same
					if (exists && !theirsDict[playerProfileData.ProfileName].Equals(playerProfileData))
					{
						matchResult = false;
						break;
					}
					else if (!exists)
					{
						matchResult = false;
						break;
					}
				}

				// If all profiles match, see if there are more remote profiles vs. our local profiles
				if (matchResult && theirs.Count != mine.Count)
				{
					matchResult = false;
				}
			}

			return matchResult;
		}
	}
}
