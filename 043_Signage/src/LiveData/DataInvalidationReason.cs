/*
 * The reasons live data is invalidated, ranging from event changes to seeks.
 */
namespace Signage.LiveData {
	public enum DataInvalidationReason { 
      EventsChanged,
      Paging,
      Seek,
      ResourcesChanged,
      VariableChanged,
      ContinuousSeek
   }
}
