 /*
  * Holds the items of one page plus the paging state around them. CurrPage starts at 1, and
  * NumItemsAcrossAllPages is a total the caller sets. HasMorePages and HasPreviousPages are
  * derived from these two values.
  */
 using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace ElneTo {
	public class PageContainer<T> {

		public static int NumItemsInPage = 10;

		public List<T> Items { get; set; }

		public int CurrPage { get; set; }

		public int NumItemsAcrossAllPages { get; set; }

		public PageContainer () {
			CurrPage = 1;
			Items = new List<T> ();
		}

		/// <summary>
		/// With 25 items at 10 per page there are 3 pages, so page 3 has no more. With 0 items,
		/// page 1 has no more either.
		/// </summary>
		public bool HasMorePages() {
			return CurrPage < Math.Ceiling ((double)NumItemsAcrossAllPages / NumItemsInPage);
		}

		public bool HasPreviousPages() {
			return CurrPage > 1;
		}

		public List<T> GetItemsOnCurrentPage() {
			return Items;
		}

		public void Add(T item) {
			Items.Add (item); 
		}

		public bool Contains(T item) {
			return Items.Contains (item);
		}

		public void Insert(int i, T item) {
			Items.Insert (i, item);
		}

		public void Sort(Comparison<T> comparison) {
			Items.Sort (comparison);
		}

	}
}
