/*
 * Describes one band of an event list: a rectangle, an optional background image URL and a list of
 * free-form item data. Bounds and ItemData are written to XML through substitute properties, the
 * bounds as separator-delimited text and the items as an array. Equality and hashing combine all
 * three parts, and the URL and the items are reported as dependent persistent items for saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	[Serializable]
	public class EventListBand : BaseLevel
	{
		private Rectangle _bounds = Rectangle.Empty;
		private DynamicUrl _backgroundImageUrl = null;
		private IList<FreeFormItemData> _itemData = new List<FreeFormItemData>();

		[XmlIgnore]
		public override bool NameSpecified => false;

		public virtual Rectangle Bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}

		/// <summary>Serializes and deserializes Bounds in a way that external engines can easily tell (avoids default serialization of Rectangles via X, Y, etc. settings)</summary>
		[XmlIgnore]
		[ExternalProperty("property_bounds")]
		public virtual string SerializableBounds
		{
			get { return Forms.RectangleToText(Bounds, ";"); }
			set
			{
				var b = Rectangle.Empty;
				// Text that cannot be parsed leaves Bounds unchanged instead of resetting it to
				// empty.
				if ( Forms.TryRectangleFromText(value, ";", out b) )
				{
					Bounds = b;
				}
			}
		}

		[ExternalProperty("property_backgroundLocation")]
		public virtual DynamicUrl BackgroundImageUrl
		{
			get { return _backgroundImageUrl; }
			set { ProcessChange(ref _backgroundImageUrl, value); }
		}

		[XmlIgnore]
		[ExternalProperty("property_itemData")]
		public virtual IEnumerable<FreeFormItemData> ItemData
		{
			get { return _itemData; }
			set { ProcessListChange(_itemData, value); }
		}

		[XmlArray("ItemData")]
		public virtual FreeFormItemData[] SerializableItemData
		{
			get { return ItemData.ToArray(); }
			// Replaces the list directly with a new copy of the array, without going through the
			// ItemData setter.
			set { _itemData = new List<FreeFormItemData>(value); }
		}

		public virtual void SetHeight(int value)
		{
			// Rectangle is a struct, so Bounds.Height cannot be assigned through the property
			// getter's copy; the field is changed in place instead.
			_bounds.Height = value;
		}

		public override bool Equals(object obj)
		{
			EventListBand band = obj as EventListBand;
			if ( band == null )
			{
				return false;
			}

			if ( this == obj )
			{
				return true;
			}

			// The item lists are compared through EqualsHelpers.ListEquals, alongside the bounds
			// and the background URL.
			return Bounds.Equals(band.Bounds) &&
				   EqualsHelpers.ObjectEquals(BackgroundImageUrl, band.BackgroundImageUrl) &&
				   EqualsHelpers.ListEquals(ItemData, band.ItemData);
		}

		public override int GetHashCode()
		{
			return Bounds.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(BackgroundImageUrl) ^ EqualsHelpers.ListGetHashCode(ItemData);
		}

		public override void Assign(object source)
		{
			if ( this != source )
			{
				base.Assign(source);
				EventListBand band = (EventListBand)source;
				Bounds = band.Bounds;
				// When Cloning is set, the URL and each item are cloned rather than shared with
				// the source band.
				BackgroundImageUrl = Cloning ? Clone(band.BackgroundImageUrl) : band.BackgroundImageUrl;
				ItemData = Cloning ? CloneEnumerable(band.ItemData) : band.ItemData;
			}
		}

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var items = new List<ILevel>(base.DependentPersistentItems);
				// A missing background image is skipped, while every item in ItemData is always
				// added.
				if ( BackgroundImageUrl != null )
				{
					items.Add(BackgroundImageUrl);
				}
				items.AddRange(ItemData);

				return items;
			}
		}
	}
}
