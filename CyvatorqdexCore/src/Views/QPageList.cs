using System;
using System.Collections.Generic;
using System.Linq;

using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Views
{
	/// <summary>
	/// Pages are kept in ascending order of unique page number, and every search below depends on
	/// that order. The page methods lock on the list itself; the base List methods take no lock.
	/// </summary>
	public class QPageList : List<IQModelPage>
	{
		public QPageList () : base() { }
		public QPageList (int capacity) : base(capacity) { }

		// Does a binary search on the list to find the nearest page to the specified number.
		private int GetNearestPageIndex(int pageNumber)
		{
			// Don't do anything if there are no entries or an invalid page number is used
			if (!this.Any() || pageNumber <= 0)
				return -1;
			
			// Define indeces for searching (within the defined list)
			int upperSearchBoundIndex = Math.Min(pageNumber, Count) - 1;
			// Page numbers are positive and unique, so page n is at index n-1 or earlier. If the
			// page there has a higher number, it is at most that many slots earlier. For example,
			// looking for 5 with page 8 at index 4 starts the range at index 1.
			int lowerSearchBoundIndex = Math.Max(0, upperSearchBoundIndex - Math.Max(0, this[upperSearchBoundIndex].PageNumber - pageNumber));
			
			// Binary search for the index with the page number
			while (lowerSearchBoundIndex < upperSearchBoundIndex)
			{
				int guessIndex = (lowerSearchBoundIndex + upperSearchBoundIndex) / 2;
				int guessPageNumber = this[guessIndex].PageNumber;
				// Because the range can close with lower and upper crossed, the returned index is
				// only near the target; callers recheck the page number there.
				if (pageNumber < guessPageNumber)
					upperSearchBoundIndex = guessIndex - 1;
				else if (pageNumber == guessPageNumber)
					return guessIndex;
				else
					lowerSearchBoundIndex = guessIndex + 1;
			}
			
			// If we got here then the index we are at is the closest previous page to what we are looking for,
			// this can be a valid page (meaning it was found) or it might only be the closest index.
			return lowerSearchBoundIndex;
		}
		
		// Binary searches the page list for the page with the number specified.
		// If no page is found then -1 is returned, otherwise the index of the
		// element within the list is returned.
		private int GetPageIndexUnlocked(int pageNumber)
		{
			// Binary search for the nearest index to the number
			int guessIndex = GetNearestPageIndex(pageNumber);

			// Check to see if the previous index is actually the index we are looking for.
			// If it is not then we have not found the index we are looking for so set
			// the value to -1. Otherwise the value returned should be the one we are looking for.
			if (guessIndex >= 0)
			{
				int guessPageNumber = this[guessIndex].PageNumber;
				if (pageNumber != guessPageNumber)
					guessIndex = -1;
			}
		
			return guessIndex;
		}
		
		public int GetPageIndex(int pageNumber)
		{
			lock (this)
			{
				return GetPageIndexUnlocked (pageNumber);
			}
		}


		// Returns the page with the specified number within the list of pages.
		// If no page is found, null is returned.
		public IQModelPage GetPage(int pageNumber)
		{
			// Init results to null
			IQModelPage results = null;
			lock (this) 
			{
				// Get the index of the page with the specified number
				int pageIndex = GetPageIndexUnlocked(pageNumber);
				// Any non-negative index from GetPageIndexUnlocked is already in range; the bounds
				// check also covers the -1 not-found case.
				if (pageIndex >= 0 && pageIndex < Count)
					results = this[pageIndex];
			}
			// Return results
			return results;
		}

		// Returns the page preceding the page with the specified number within the list of pages.
		// If no such page is found, null is returned.
		public IQModelPage GetPreviousPage(int pageNumber)
		{
			// Init results to null
			IQModelPage results = null;
			lock (this)
			{
				// Get the index of the page before the page with the specified number
				int pageIndex = GetPageIndexUnlocked(pageNumber) - 1;
				// When the page is not found, the index becomes -2 and the result is null. The
				// "Count - 1" bound is always met once the page itself is found.
				if (pageIndex >= 0 && pageIndex < Count - 1)
					results = this[pageIndex];
			}
			// Return results
			return results;
		}
		
		// Returns the page following the page with the specified number within the list of pages.
		// If no such page is found, null is returned.
		public IQModelPage GetNextPage(int pageNumber)
		{
			// Init results to null
			IQModelPage results = null;
			lock(this)
			{
				// Get the index of the page after the page with the specified number
				int pageIndex = GetPageIndexUnlocked(pageNumber) + 1;
				// When the page is not found, the index becomes 0 and fails the "> 0" test, so the
				// result is null.
				if (pageIndex > 0 && pageIndex < Count)
					results = this[pageIndex];
			}
			// Return results
			return results;
		}
		
		// Removes the specified page from the list of pages.
		// If an item was removed from the list then true is returned, otherwise false.
		public bool RemovePage(IQModelPage page)
		{
			int pageIndex;
			lock (this)
			{
				// Get the index of the page within the list
				pageIndex = GetPageIndexUnlocked(page.PageNumber);
			
				// If the page was found in the list, then it must be removed
				if (pageIndex >= 0)
					RemoveAt(pageIndex);
			}
			return pageIndex >= 0;
		}
		
		// Inserts the specified page into the list of pages.
		// The pages are inserted into the list so that they are sorted in ascending order of their page numbers.
		// If an item could not be added to the list then false is returned, otherwise true.
		public bool InsertPage(IQModelPage page)
		{
			lock (this)
			{
				// Find the index of the nearest page
				int pageIndex = GetNearestPageIndex(page.PageNumber);

				// Check to see if we found the closest (or nearest) page
				if (pageIndex >= 0)
				{	
					// Get the page number of the nearest page
					int foundPageNumber = this[pageIndex].PageNumber;
					
					// If they are the same then a duplicate page cannot be added
					if (foundPageNumber == page.PageNumber)
						return false;
					
					// Otherwise adjust the index accordingly to point to the correct item in the list
					if (foundPageNumber < page.PageNumber)
						++pageIndex;
				}
				else
				{
					// Other wise its the first page
					pageIndex = 0;
				}
				
				// Insert the page into the correct position within the sorted list
				Insert(pageIndex, page);
			}
			return true;
		}
	}
}
