/*
 * Settings a data retriever reads: format, URL, filter, joins, sorting, grouping, shuffling,
 * staleness and update timing. FilterEnabled is the only member that can also be set.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel {

	public interface IDataRetrieverProperties {
		DataFormat DataFormat {
			get;
		}
		IEnumerable<string> DistinctFields {
			get;
		}
		DynamicUrl DynamicUrl {
			get;
		}
		BooleanValue Filter {
			get;
		}
		IEnumerable<EventListBand> GroupByBands {
			get;
		}
		bool HasAlternateContent {
			get;
		}
		bool HasFallbackContent {
			get;
		}
		TimeSpan StaleDuration {
			get;
		}
		IEnumerable<JoinedDataSet> Joins {
			get;
		}
		ShuffleProperties ShuffleProperties {
			get;
		}
		IEnumerable<EventListSortRule> SortRules {
			get;
		}
		TimeSpan UpdateInterval {
			get;
		}
		string Label {
			get;
		}
		bool FilterEnabled {
			get;
			set;
		}
	}
}
