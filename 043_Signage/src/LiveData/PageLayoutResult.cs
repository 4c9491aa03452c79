/*
 * Holds per-page group-by and item band counts in insertion order, and maps a cumulative item row
 * back to the page that holds it.
 */
using System.Collections.Generic;

namespace Signage.LiveData
{
	public class PageLayoutResult
	{
		public int GroupByBandCount { get; set; }
		public int ItemBandCount { get; set; }
	}

	/// <summary>
	/// Contains an ordered list of PageLayoutResult instances.
	/// </summary>
	public class PageLayoutResultSet : IEnumerable<PageLayoutResult>
	{
		private readonly List<PageLayoutResult> _pages = new List<PageLayoutResult>();

		public PageLayoutResultSet()
		{
		}

		public int Count { get { return _pages.Count; } }

		public PageLayoutResult this[int index] { get { return _pages[index]; } }

		public void AddPage(PageLayoutResult page)
		{
			_pages.Add(page);
		}

		/// <summary>
		/// Determine the page index given the cumulative row index.
		/// </summary>
		public int PageIndexOfRow(int rowIndex)
		{
			// Pages cover consecutive row ranges by their item counts: with counts 5, 3 and 4, row
			// 6 lies in 5–7 and returns 1. A row past the total, or a negative row, returns Count,
			// and a page with no items never matches.
			int pageIndex = 0;
			int firstRowOnPage = 0;
			foreach (var page in _pages)
			{
				int firstRowOnNextPage = firstRowOnPage + page.ItemBandCount;
				if (firstRowOnPage <= rowIndex && rowIndex < firstRowOnNextPage)
				{
					break;
				}

				firstRowOnPage = firstRowOnNextPage;
				++pageIndex;
			}

			return pageIndex;
		}

		public IEnumerator<PageLayoutResult> GetEnumerator()
		{
			return _pages.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
