/*
 * Text data for a pagination button that adds a button kind on top of the inherited text. Kind is
 * written to XML as its name through SerializableKind, with Back as the EnumUtils.Convert
 * fallback. Kind also takes part in equality, hashing and Assign alongside the inherited state.
 */
using System;
using ZalvaTro.Base;
using static Logging;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Identifies a button used to navigate through a paginated message.
	/// </summary>
	public class PaginationData : FreeFormTextData
    {
		#region Member Variables
        public const String DisplayFieldName = "Pagination";
		private PaginationKind _kind;
		#endregion

		#region Constructor
		public PaginationData() : base()
		{
			// At this point _kind still holds the enum's default value, so Text starts as that
			// value's name. Later changes to Kind do not rewrite Text.
			Text = _kind.ToString();
		}

		#region Properties
		/// <summary>
		/// Button kind to be used when a message is paginated.
		/// </summary>
		[ExternalProperty("property_paginationKind")]
		[XmlIgnore]
		public virtual PaginationKind Kind
		{
			get { return _kind; }
			set
			{
				_kind = value;
			}
		}

		[XmlElement("Kind")]
		public virtual string SerializableKind
		{
			get { return Kind.ToString(); }
			set { Kind = EnumUtils.Convert( this, value, PaginationKind.Back); }
		}
		#endregion

		#region TextData Members
        public override bool Equals(object obj)
        {
			var other = obj as PaginationData;
			if (other is null) return false;

			return base.Equals(obj)
				   && Kind == other.Kind;
        }

        public override int GetHashCode()
        {
		    return base.GetHashCode()
		           ^ Kind.GetHashCode();
        }

		public override void Assign(Object source)
        {
			if (!ReferenceEquals( this, source ))
			{
				base.Assign(source);
				if (source is PaginationData data)
				{
					Kind = data.Kind;
				}
			}
        }
        #endregion
        #endregion

    }
}
