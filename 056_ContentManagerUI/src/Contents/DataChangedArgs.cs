/*
 * Carries the result of one feed-data fetch to listeners: the events retrieved, or the exception
 * if the fetch failed.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Contents
{
   public class DataChangedArgs : EventArgs
   {
      public DataChangedArgs(IEnumerable<Event> items, Exception exception)
      {
         Items = items;
         Exception = exception;
      }

      public IEnumerable<Event> Items { get; private set; }
      public Exception Exception { get; private set; }
   }
}
