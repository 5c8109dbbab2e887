/*
 * Holds booth revenue and view counts per day for the last NumDays days, shared as a single
 * instance through BaseSingletonModel. GetInstanceAsync creates the shared instance and loads it
 * from LandeTor only on first creation; later calls return it as it is. ReloadAsync refreshes it
 * in place and stamps TimeLastUpdated.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace ElneTo
{
	public class BoothStats : BaseSingletonModel {
		public const int NumDays = 14;

		public Dictionary<DateTime, float> Revenues { get; set; }
		public Dictionary<DateTime, int> BoothViews { get; set; }

		/// <summary>
		/// isNew is read before SingletonInstance runs, because that call registers the instance.
		/// If the first load throws, the model is invalidated before the error is rethrown.
		/// </summary>
		public static async Task<BoothStats> GetInstanceAsync() {
			var isNew = !HasValueForType (typeof(BoothStats));
			BoothStats stats = (BoothStats)SingletonInstance (
				typeof(BoothStats),
				() => new BoothStats ()
			);
			if (isNew) {
				try {
					await stats.ReloadAsync ();
				} catch (Exception e) {
					InvalidateModel (typeof(BoothStats));
					throw e;
				}
			}
			return stats;
		}

		private BoothStats() {
			Revenues = new Dictionary<DateTime, float> ();
			BoothViews = new Dictionary<DateTime, int> ();
		}

		public async Task ReloadAsync() {
			JObject resp = await LandeTor.GetBoothStatsAsync (NumDays);

			// Each entry is a [date, value] pair, and a date seen twice keeps its last value. The
			// dictionaries are never cleared, so dates missing from this response keep whatever
			// earlier loads stored.
			var revenues = resp ["getBoothStatsResponse"] ["revenue"];
			for (var i = 0; i < revenues.Count (); i++) {
				var revenue = ExtractFloat (revenues [i] [1]);
				Revenues[ExtractDateTime(revenues[i][0])] = revenue;
			}
			var itemViews = resp ["getBoothStatsResponse"] ["itemViews"];
			for (var i=0; i < itemViews.Count (); i++) {
				var views = ExtractInt (itemViews [i] [1]);
				BoothViews [ExtractDateTime(itemViews[i][0])] = views;
			}

			TimeLastUpdated = DateTime.Now;
		}

	}
}
