/*
 * Lists three table formats, Csv, Json and Rss, with no serialization attributes.
 */
namespace ZALVATRO.CloudClient.ContentLibrary;

    public enum TableFormat {
        Csv,
        Json,
        Rss,
    }
