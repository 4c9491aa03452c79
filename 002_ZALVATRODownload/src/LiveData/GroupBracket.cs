/*
 * An inclusive range of indexes into the container's EventList. Events returns that slice, so
 * start 2 and end 4 give GetRange(2, 3), which is events 2, 3 and 4.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZalvaTro.Download.LiveData
{
    internal class GroupBracket 
    {
        public int StartIndex { get; }
        private int EndIndex { get; }

		public GroupBracket(int startIndex, int endIndex)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
        }

        public IEnumerable<Event> Events(LiveDataContainer container)
        {
            return container.EventList.GetRange(this.StartIndex, this.EndIndex - this.StartIndex + 1);
        }
	}
}
