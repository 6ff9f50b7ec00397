// Replacement for JW.Pager (not the original), written from its callers: a page of a list and the window of page numbers round it.
using System;

namespace JW
{
	public class Pager
	{
		public int CurrentPage { get; }
		public int StartPage { get; }
		public int EndPage { get; }
		public int StartIndex { get; }
		public int EndIndex { get; }

		public Pager(int totalItems, int currentPage, int pageSize, int maxPages)
		{
			int lastPage = Math.Max(1, (totalItems + pageSize - 1) / pageSize);
			CurrentPage = Math.Max(1, Math.Min(currentPage, lastPage));
			// At most maxPages numbers, the current one in the middle where the ends allow.
			StartPage = Math.Max(1, Math.Min(CurrentPage - maxPages / 2, lastPage - maxPages + 1));
			EndPage = Math.Min(lastPage, StartPage + maxPages - 1);
			StartIndex = (CurrentPage - 1) * pageSize;
			EndIndex = Math.Min(StartIndex + pageSize, totalItems) - 1;
		}
	}
}
