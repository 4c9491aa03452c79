/*
 * A multi-year timeline scale where each unit spans 100 years and is captioned with its four-digit
 * year.
 */
namespace ContentManager.UI.Timelines
{
    using System;

    public class CenturyScale : MultiYearScale
    {
        protected override string ShortCaption(System.DateTime dt)
        {
            return dt.ToString("yyyy");
        }

        protected override int YearsPerUnit
        {
            get { return 100; }
        }
    }
}
