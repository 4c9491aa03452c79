using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ContentManager.DataModel;

namespace Signage.Charts
{
    public class ChartGenerator : ChartGeneratorBase
    {
        public ChartGenerator(ChartContent content, IEnumerable<Event> data)
            : base(content)
        {
            // Null data becomes an empty sequence, which produces the JSON "[]", a null minimum
            // and a null maximum.
            Data = data ?? Enumerable.Empty<Event>();
        }

        /// <summary>
        /// Gets data events associated with this chart.
        /// </summary>
        private IEnumerable<Event> Data { get; }

        /// <summary>
        /// This returns the rows as JSON, plus axis bounds taken from the value fields across all
        /// rows.
        /// </summary>
        private (string JsonData, double? MinValue, double? MaxValue) DataToJson()
        {
            var chartData = new List<IDictionary<string, object>>();

            double? minValue = null;
            double? maxValue = null;

            foreach (var dataItem in Data)
            {
                // The row keys use Event.Comparer, so field names match the way events compare
                // their keys.
                var chartRow = new Dictionary<string, object>(Event.Comparer);

                // Category fields are kept as strings and do not affect the bounds.
                AddFields(Content.Layout.CategoryFields?.Fields, chartRow, dataItem, false);

                (var itemMin, var itemMax) = AddFields(Content.Layout.ValueFields?.Fields, chartRow, dataItem, isValue: true);

                if (itemMin.HasValue)
                {
                    minValue = minValue.HasValue ? Math.Min(minValue.Value, itemMin.Value) : itemMin;
                }

                if (itemMax.HasValue)
                {
                    maxValue = maxValue.HasValue ? Math.Max(maxValue.Value, itemMax.Value) : itemMax;
                }

                chartData.Add(chartRow);
            }

            // Each row becomes a JSON object keyed by field name, in data order.
            var jsonData = JsonSerializer.Serialize(chartData);

            // The minimum is pinned to 0 when every value is non-negative. Otherwise it is null,
            // which leaves that bound unset.
            minValue = (minValue >= 0) ? 0 : (double?)null;
            // A null maximum (no values) stays null. For values 3, 7 and 2, the result is minimum
            // 0 and maximum 8.
            maxValue = maxValue + 1; //this ensure that a chart won't start with the highest value equaling zero, which would cause division by zero errors.

            return (jsonData, minValue, maxValue);
        }

        private static (double? minValue, double? maxValue) AddFields(IEnumerable<ChartField> fields, IDictionary<string, object> chartRow, Event item, bool isValue)
        {
            double? minValue = null;
            double? maxValue = null;
            if (fields != null)
            {
                foreach (var chartField in fields)
                {

                    // Each field is looked up by name, and a later field with the same name
                    // overwrites the earlier one in the row.
                    var itemStringValue = item.Value(chartField.FieldName);

                    object itemValue = itemStringValue;
                    if (isValue)
                    {
                        // The parse uses the current culture. A value that cannot be parsed
                        // becomes 0 and counts toward the bounds, so a row of "n/a" pulls the
                        // minimum to 0.
                        if (!double.TryParse(itemStringValue, out double itemDoubleValue))
                        {
                            itemDoubleValue = 0;
                        }

                        itemValue = itemDoubleValue;
                        minValue = minValue.HasValue ? Math.Min(minValue.Value, itemDoubleValue) : itemDoubleValue;
                        maxValue = maxValue.HasValue ? Math.Max(maxValue.Value, itemDoubleValue) : itemDoubleValue;

                    }

                    chartRow[chartField.FieldName] = itemValue;
                }
            }

            return (minValue, maxValue);
        }
    }
}
