/*
 * Defines the common base for user input screens, holding a time-out in seconds, a background URL
 * and a transparency flag. Equality and the hash both use the time-out, Name and background URL.
 * The background URL is added to the reported URLs and to the dependent persistent items, and it
 * is cloned when Assign runs in cloning mode.
 */
using System;
using ZalvaTro.Base;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// User input, which will be pushed back to the server.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(NumericUserInput))]
	public abstract class UserInput : BaseLevel
	{
		private int          _timeoutSecs;
		private bool         _isTransparent;
		private DynamicUrl _backgroundUrl;
		public virtual int TimeoutSecs
		{
			get { return _timeoutSecs; }
			set
			{
				// Negative time-outs throw ArgumentException before any change is recorded; zero
				// is allowed.
				if(value < 0)
					throw new ArgumentException("Time-out value cannot be negative.", nameof(value));

				this.ProcessChange(ref _timeoutSecs, value, "Time out");
			}
		}

		[ExternalProperty("property_backgroundLocation")]
		public virtual DynamicUrl BackgroundUrl
		{
			get { return _backgroundUrl; }
			set { this.ProcessChange(ref _backgroundUrl, value, "Background location", Changed); }
		}
        
        public virtual bool IsTransparent
        {
            get { return _isTransparent; }
            set { this.ProcessChange(ref _isTransparent, value, "Transparent"); }
        }
		public override bool Equals(object obj)
		{
			bool equals = false;

			if(obj != null)
			{
				UserInput other = obj as UserInput;
				if(other != null)
					equals = 
                        TimeoutSecs == other.TimeoutSecs &&
                        EqualsHelpers.ObjectEquals(Name, other.Name) &&
                        EqualsHelpers.ObjectEquals(BackgroundUrl, other.BackgroundUrl);
			}

			return equals;
		}

		public override int GetHashCode()
		{
			// XORs the time-out with the URL and Name hashes when they are present, the same
			// fields that Equals compares.
			int hashCode = TimeoutSecs.GetHashCode();

			DynamicUrl backgroundUrl = BackgroundUrl;
			if(backgroundUrl != null)
				hashCode ^= backgroundUrl.GetHashCode();

			if(Name != null)
				hashCode ^= Name.GetHashCode();

			return hashCode;
		}

		public override ICollection<DynamicUrl> Urls
		{
			get
			{
				// Adds to whatever collection base.Urls returns.
				var urls = base.Urls;

				if(BackgroundUrl != null)
					urls.Add(BackgroundUrl);

				return urls;
			}
		}

		public override void Assign(object source)
		{
			if(!ReferenceEquals(this, source))
			{
				base.Assign(source);

				var other = (UserInput)source;
				TimeoutSecs = other.TimeoutSecs;
				// Clones the URL when cloning, so the copy does not share a DynamicUrl with the
				// source.
				BackgroundUrl = Cloning ? Clone(other.BackgroundUrl) : other.BackgroundUrl;
			}
		}

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Copies the base list before adding the URL, so the base property's list is left
				// unchanged.
				var data = new List<ILevel>(base.DependentPersistentItems);

				if(BackgroundUrl != null)
					data.Add(BackgroundUrl);

				return data;
			}
		}
	}
}
