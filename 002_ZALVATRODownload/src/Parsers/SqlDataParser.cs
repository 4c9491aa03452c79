/*
 * Turns each row of a data reader into an event keyed by trimmed column names, with each value
 * converted to trimmed text; parsing from a stream is not supported.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace ZalvaTro.Download.Parsers
{
    public class SqlDataParser : DataParser
    {
        public SqlDataParser()
        {
        }

        public override Task<List<Event>> ParsedDataFromStreamAsync(System.IO.Stream stream)
        {
            throw new NotSupportedException("The class " + GetType().Name + " does not support parsing data from a stream.");
        }

        public override List<Event> ParsedDataFromReader(IDataReader reader)
        {
            var events = new List<Event>();
            while (reader.Read())
            {
                var ev = new Event();

                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var field = reader.GetName(i).Trim();

                    var value = reader.GetValue(i);
                    // A database null comes back from GetValue as DBNull, whose ToString is empty,
                    // so it is stored as an empty string.
                    var valueString = value == null ? null : value.ToString().Trim();

                    ev.SetValue(field, valueString);
                }

                events.Add(ev);
            }

            return events;
        }
    }
}
