/*
 * Strategy for live data that holds either the raw downloaded bytes or a list of Events read from
 * a database reader. EventList turns either form into events with a DataParser. It returns null
 * after logging when the content is missing, unparsable or of an unexpected type. Reading and
 * version capture both use the strategy's lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Parsers;

namespace ZalvaTro.Download.Cache
{
    public class LiveDataStrategy : BaseStrategy
    {
        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            // A MemoryStream is returned through ToArray, which copies its entire contents
            // regardless of the current position.
            if (stream is MemoryStream memoryStream)
            {
                return memoryStream.ToArray();
            }

            // Any other stream is copied from its current position into a memory buffer, and the
            // buffer is disposed once the array is taken.
            MemoryStream dataStream = null;
            bool copied = false;
            try
            {
                dataStream = new MemoryStream();
                copied = true;
                stream.CopyTo(dataStream);
                return dataStream.ToArray();
            }
            finally
            {
                if (copied)
                {
                    dataStream.Dispose();
                }
            }
        }

        public override object LoadFromReader(IDataReader reader)
        {
            var eventList = new List<Event>();

            try
            {
                lock (_lock)
                {
                    // Rows are read under the lock, and reading stops early if the strategy is
                    // disposed. An exception while reading is logged, and the rows read before it
                    // are still returned.
                    while (!IsDisposed && reader.Read())
                    {
                        LoadRow(reader, eventList);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error($"Unexpected error loading data table from database.", ex);
            }
            
            if (Logging.IsDebugEnabled)
            {
                int ctr = 1;
                foreach (Event evt in eventList)
                {
                    Logging.Logger.Debug("SQL query returned:");
                    Logging.Logger.Debug("===Row: " + ctr++);
                    foreach (string name in evt.FieldNames)
                    {
                        Logging.Logger.Debug(name + " = " + evt.Value(name));
                    }
                }
            }
            
            return eventList;
        }

        /// <summary>
        /// Each row becomes one Event keyed by trimmed column names. Values are converted to
        /// trimmed strings, and a later column with the same trimmed name overwrites an earlier
        /// one.
        /// </summary>
        private static void LoadRow(IDataRecord reader, ICollection<Event> result)
        {
            var currentEvent = new Event();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string fieldName = reader.GetName(i).Trim();
                string fieldValue = reader.GetValue(i)?.ToString().Trim();
                
                currentEvent.SetValue(fieldName, fieldValue);
            }
            
            result.Add(currentEvent);
        }

        public List<Event> EventList(DataParser parser)
        {
            return EventList(parser, out _);
        }

        /// <summary>
        /// Captures the version under the same lock as the content, so callers can tell whether the
        /// events they got are still current.
        /// </summary>
        public List<Event> EventList(DataParser parser, out int version)
        {
            lock (_lock)
            {
                version = Version;
                return EventList(parser, Content);
            }
        }
        
        public static List<Event> EventList(DataParser parser, object content)
        {
            if (content == null)
            {
                Logging.Logger.Error($"LiveDataStrategy.EventList requested by Content wasn't set.");
                return null;
            }

            // Events that came from a database reader are returned as the same list instance,
            // without parsing.
            if (content is List<Event> eventList)
            {
                return eventList;
            }
            
            if (content is byte[] data)
            {
                using var dataStream = new MemoryStream(data);
                try
                {
                    // .Result blocks until the parser finishes. A parse failure is logged and
                    // yields null rather than an exception.
                    return parser.ParsedDataFromStreamAsync(dataStream).Result;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error while parsing live data. Data likely corrupted.", ex);
                    return null;
                }
            }
            
            Logging.Logger.Error($"Unexpected type sent to {nameof(LiveDataStrategy)}.{nameof(EventList)}: {content.GetType()}");
            return null;
        }

        /// <summary>
        /// Only DataTable content needs disposal here. Byte arrays and event lists are left to the
        /// garbage collector.
        /// </summary>
        protected override void DisposeContent(object content)
        {
            if (content is DataTable dataTable)
            {
                dataTable.Dispose();
            }
        }
    }
}
