/*
 * Applies text converters to a string, choosing the converter-specific routine by the converter's
 * runtime type. ConvertedText runs the converters in order, passing each output as the next input,
 * and returns the text unchanged when there are no converters.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    public static class TextConverterUtil
    {
        public static string ConvertedText(string text, IEnumerable<TextConverter> converters, IPlayerContext context)
        {
            string result = text;

            if (converters != null)
            {
                foreach (TextConverter cvtr in converters)
                {
                    result = Converted(cvtr, result, context);
                }
            }

            return result;
        }


        public static string Converted(this TextConverter tc, string text, IPlayerContext context)
        {
            // Supports only date, HTML and image converters; any other converter type throws an
            // ArgumentException that names its type.
            return tc switch
            {    
                DateTextConverter dc   => DateTextConverterUtil  .ConvertedOverride(dc, text, context),
                HtmlTextConverter hc   => HtmlTextConverterUtil  .ConvertedOverride(hc, text, context),
                ImageTextConverter ic  => ImageTextConverterUtil .ConvertedOverride(ic, text, context),
                _ => throw new ArgumentException($"Unknown {nameof(TextConverter)} type: \"{tc.GetType()}\"")
            }; 
        }
    }
}
