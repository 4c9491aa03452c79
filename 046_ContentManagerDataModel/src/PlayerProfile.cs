/*
 * Keeps one settings object and one status object for the profile's lifetime; assigning either
 * property copies the new values in through Assign, and a null assignment is ignored.
 */
using System;
using ContentManager.DataModel;

namespace ContentManager.DataModel
{
	[Serializable]
	public class PlayerProfile
	{
		#region fields

		readonly ProfileSettings _settings = new ProfileSettings();
		readonly ProfileStatus _status = new ProfileStatus();
		#endregion

		#region properties

		public ProfileSettings Settings
		{
			get { return _settings; }
			set
			{
				if (value is not null)
				{
					_settings.Assign(value);
				}
			}
		}

		public ProfileStatus Status
		{
			get { return _status; }
			set
			{
				if (value is not null)
				{
					_status.Assign(value);
				}
			}
		}

		#endregion
	}
}
