/*
 * Holds a profile name and a deployment id. Equality and hashing use just those two, so
 * DatabaseId, which JSON serialization skips, never changes a comparison.
 */
using ZalvaTro.Base;
using System.Text.Json.Serialization;

namespace ZalvaTro.WebServicesShared
{
    public class ProfileData
	{
		public ProfileData()
		{

		}

		[JsonIgnore]
		public int DatabaseId { get; set; }

		public string ProfileName { get; set; }

		public string DeploymentId { get; set; }

		public override bool Equals(object obj)
		{
			var otherProfileData = obj as ProfileData;

			if (otherProfileData == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}

			// Strings compare ordinally and case-sensitively, and two null values count as equal.
			return (ProfileName == otherProfileData.ProfileName && DeploymentId == otherProfileData.DeploymentId);
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(ProfileName, DeploymentId);
		}
	}
}
