/*
 * Builds one event per asset of a map content item found through the data lookup helper by the
 * format's content ID; the stream passed in is never read. Each event carries the asset's X, Y,
 * floor and zone, blank when the asset has no location, followed by its attribute values keyed by
 * the floor data's attribute names. The async override runs this work as a separate task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using Newtonsoft.Json.Linq;

namespace ZalvaTro.Download.Parsers
{
   public class MapDataParser : DataParser
   {
      private readonly MapDataFormat _format;
      private readonly IDataLookupHelper _dataHelper;

      public MapDataParser(MapDataFormat format, IDataLookupHelper dataHelper)
      {
         _format = format;
         _dataHelper = dataHelper;
      }

      private List<Event> ParsedDataFromStream(Stream stream)
      {
         // The cast throws if the found content is not MapContent; a null result is reported with
         // the content ID.
         var content = (MapContent)_dataHelper.FindContent(_format.ContentId);
         if (content == null)
         {
            throw new InvalidOperationException("Unable to find content with ID " + _format.ContentId);
         }

         // Sized to the asset count, since exactly one event is added per asset.
         var map = new List<Event>(content.FloorData.Assets.Count());
         var attributeNames = content.FloorData.AssetAttributeNames;

         foreach (var asset in content.FloorData.Assets)
         {
            Event assetEvent = new Event();

            // Extract info from asset Location
            string assetX, assetY, assetFloor, assetZone;
            if (asset.Location != null)
            {
               assetX = asset.Location.Position.X.ToString();
               assetY = asset.Location.Position.Y.ToString();
               assetFloor = asset.Location.Floor.ToString();
               assetZone = asset.Location.Zone;
            }
            else
            {
               // Empty strings rather than nulls, so the four location fields are set for every
               // asset, located or not.
               assetX = string.Empty;
               assetY = string.Empty;
               assetFloor = string.Empty;
               assetZone = string.Empty;
            }

            assetEvent.SetValue(FloorData.XFieldName, assetX);
            assetEvent.SetValue(FloorData.YFieldName, assetY);
            assetEvent.SetValue(FloorData.FloorFieldName, assetFloor);
            assetEvent.SetValue(FloorData.ZoneFieldName, assetZone);


            // Extract info from asset attribute list
            for (int i = 0; i < attributeNames.Count(); i++)
            {
               // Names and values are paired by position: the i-th attribute name goes with the
               // asset's i-th attribute, and an asset with fewer attributes than names makes
               // ElementAt throw.
               string attname = attributeNames.ElementAt(i);
               string attval = asset.Attributes.ElementAt(i);
               assetEvent.SetValue(attname, attval);
            }

            map.Add(assetEvent);
         }

         return map;
      }

      public async override Task<List<Event>> ParsedDataFromStreamAsync(Stream stream)
      {
         return await Task.Factory.StartNew<List<Event>>(() => ParsedDataFromStream(stream));
      }
   }
}
