/*
 * Holds the process-wide parser factory, which starts as a DataParserFactory and can be replaced
 * through RegisterLiveDataParserFactory. CreateParser delegates every request to whichever factory
 * is current.
 */
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using System;

namespace ZalvaTro.Download.Parsers {
    public static class DataParsing {
        private static IDataParserFactory _parserFactory = new DataParserFactory();

        public static void RegisterLiveDataParserFactory(IDataParserFactory factory) {
            _parserFactory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public static DataParser CreateParser(DataFormat format, IPlayerContext context, IFileRetriever fileRetriever) {
            // The field is read once into a local, so the null check and the Create call use the
            // same factory even if it is replaced in between.
            IDataParserFactory factory = _parserFactory;

            if (factory == null)
                throw new InvalidOperationException("Cannot create markup parser. Parser factory has not been registered.");

            return factory.Create(format, context, fileRetriever);
        }
    }
}
