/*
 * Renders a sequence of events as rows by walking them in a fixed order of hooks. RenderRows calls
 * StartRows once, then for each event StartRow, WriteFieldNameToRow per field with its localized
 * value, and EndRow, and finally EndRows with the output stream. Every hook is empty here, so a
 * subclass overrides only the ones its format needs. Because the stream is passed only to EndRows,
 * a subclass has to keep its rows until that last call before writing them.
 */
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    internal abstract class LiveDataRenderer
    {
        private readonly IPlayerContext _context;

        protected const string RowsKey = "Rows";
        public const string RowKey = "Row";
        
        protected LiveDataRenderer(IPlayerContext context)
        {
            _context = context;
        }

        public void RenderRows(IEnumerable<Event> data, string[] fieldNames, Stream stream)
        {
            StartRows();

            foreach (var item in data)
            {
                RenderRow(item, fieldNames);
            }
            
            EndRows(stream);
        }

        protected virtual void StartRows()
        {
        }

        /// <summary>
        /// When fieldNames is null or empty, each event is rendered with its own FieldNames, so
        /// rows can have different columns. Otherwise every row gets the same listed fields in the
        /// given order.
        /// </summary>
        private void RenderRow(Event ev, ICollection<string> fieldNames)
        {
            StartRow();

            foreach (var fieldName in fieldNames == null || fieldNames.Count == 0 ? 
                ev.FieldNames : fieldNames)
            {
                WriteFieldNameToRow(fieldName, EventUtil.ValueI18n(ev, fieldName, _context));
            }

            EndRow();
        }
        
        protected virtual void StartRow()
        {
        }
        
        protected virtual void WriteFieldNameToRow(string fieldName, string value)
        {
        }

        protected virtual void EndRow()
        {
        }

        protected virtual void EndRows(Stream stream)
        {
        }
    }
}
