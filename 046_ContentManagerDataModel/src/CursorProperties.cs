/*
 * Holds cursor settings: how many records to fetch and whether the cursor may wrap. The sign of
 * FetchCount gives the direction. Equality, hashing and Assign use both values.
 */
using System;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	[Serializable]
	public class CursorProperties : BaseLevel
	{
		[ExternalProperty("property_fetchCount")]
		public virtual int FetchCount
		{
			get => _fetchCount;
			set => _fetchCount = value;
		}

		[ExternalProperty("property_canWrap")]
		public virtual bool CanWrap
		{
			get => _canWrap;
			set => _canWrap = value;
		}
		

		public override void Assign( object source )
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign( source );
				var input = (CursorProperties) source;
				FetchCount = input.FetchCount;
				CanWrap = input.CanWrap;
			}
		}

		public override bool Equals( object obj )
		{
			var t = obj as CursorProperties;
			if (t == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return EqualsHelpers.ObjectEquals(FetchCount, t.FetchCount ) && EqualsHelpers.ObjectEquals(CanWrap, t.CanWrap );
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode( FetchCount, CanWrap );
		}

		public override string ToString()
		{
			var retVal = "Cursor";
			var count = FetchCount;
			// A zero count gives just "Cursor". Otherwise the sign picks the direction: -5 with
			// CanWrap false reads "Cursor fetches previous 5 records, no wrap".
			if( count != 0 )
			{
				string direction;
				if( count > 0 )
					direction = "next";
				else
				{
					count = -count;
					direction = "previous";
				}
				retVal = retVal + " fetches " + direction + " " + count + " records, ";
				retVal += CanWrap ? "can wrap" : "no wrap";
			}
			return retVal;
		}


        /// <summary>
        /// Under the XmlSerializer NameSpecified convention, returning false keeps Name from ever
        /// being written for this type.
        /// </summary>
        [XmlIgnore]
		public override bool NameSpecified
		{
			get { return false; }
		}

		private int _fetchCount;
		private bool _canWrap;
	}
}
