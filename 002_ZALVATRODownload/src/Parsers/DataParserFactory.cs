/*
 * Maps a DataFormat to the parser that handles it. The format's runtime type is tested against
 * each known format type in a fixed order, and a new parser is returned for the first match. Some
 * parsers also receive the player context or the file retriever. A format that matches nothing
 * raises an exception instead of returning null.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Cache;

namespace ZalvaTro.Download.Parsers {
    public class DataParserFactory : IDataParserFactory {
        public DataParser Create(DataFormat format, IPlayerContext context, IFileRetriever fileRetriever) {
            DataParser result;

            // The checks are type tests run in sequence, so a format deriving from one of the
            // checked types goes to that type's parser, and if it fits several checks the earliest
            // one wins.
            RssDataFormat rssFormat = format as RssDataFormat;
            if (rssFormat != null) {
                result = new RssDataParser(rssFormat, context);
            }
            else {
                XmlDataFormat xmlFormat = format as XmlDataFormat;
                if (xmlFormat != null) {
                    result = new XmlDataParser(xmlFormat, context, fileRetriever);
                }
                else if (format is DelphiDataFormat) {
                    result = new DelphiDataParser();
                }
                else {
                    DaylightDataFormat daylightFormat = format as DaylightDataFormat;
                    if (daylightFormat != null) {
                        result = new DaylightDataParser(daylightFormat);
                    }
                    else if (format is EspDataFormat) {
                        result = new EspDataParser();
                    }
                    else {
                        CsvDataFormat csvFormat = format as CsvDataFormat;
                        if (csvFormat != null) {
                            result = new CsvDataParser(csvFormat);
                        }
                        else {
                            OperaDataFormat operaFormat = format as OperaDataFormat;
                            if (operaFormat != null) {
                                result = new OperaDataParser(operaFormat);
                            }
                            else {
                                MapDataFormat mapFormat = format as MapDataFormat;
                                if (mapFormat != null) {
                                    // This is the only branch that dereferences context here,
                                    // taking its DataHelper; the RSS, XML and JSON parsers receive
                                    // context as it is.
                                    result = new MapDataParser(mapFormat, context.DataHelper);
                                }
                                else if (format is SqlDataFormat) {
                                    result = new SqlDataParser();
                                }
                                else {
                                    JsonDataFormat jsonFormat = format as JsonDataFormat;
                                    if(jsonFormat != null) {
                                        result = new JsonDataParser(jsonFormat, context, fileRetriever);
                                    }
                                    else {
                                        // Exchange calendar formats are recognized only so they
                                        // can be rejected with NotSupportedException, which lets
                                        // callers tell them apart from unknown types that get
                                        // ArgumentException.
                                        if (format is ExchangeCalendarDataFormat) {
                                            throw new NotSupportedException("Exchange calendar data format is not supported.");
                                        }
                                        // A null format fails every type test and reaches this
                                        // line, where calling GetType on it throws
                                        // NullReferenceException.
                                        throw new ArgumentException("Unknown data format type: " + format.GetType()?.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return result;
        }
    }
}
