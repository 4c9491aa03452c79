/*
 * Adds no state or behaviour to FreeFormItemData; only its type differs.
 */
namespace ContentManager.DataModel
{
    public class TabularEventListColumnData : FreeFormItemData
    {
        public TabularEventListColumnData()
            : base()
        {
        }
    }
}
