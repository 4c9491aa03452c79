/*
 * The kinds of band: GroupBy or Item.
 */
namespace Signage.LiveData {
	public enum BandType { 
      GroupBy,
      Item
   }
}
