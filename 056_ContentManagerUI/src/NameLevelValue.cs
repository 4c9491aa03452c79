/*
 * Wraps a level item with a display string and a sort order. Content categories come first, then
 * other categories, then plain items, each group sorted by name. Category display text comes from
 * LevelManager, and a flash item that is not screen flush gets an "(Unsupported)" suffix.
 */
using System;
using ContentManager.UI.Shared;

namespace ContentManager.UI {
    internal class NameLevelValue : IComparable {
        private readonly DataModel.ILevel _item;
        private readonly string _displayName;

        public NameLevelValue(DataModel.ILevel item) : this(item, false) { }

        public NameLevelValue(DataModel.ILevel item, bool isWorkflowEnabled) {
            _item = item;

            // Content categories are tested first and get the workflow-aware name; an item
            // matching neither category type falls through to its own Name.
            if (_item is DataModel.ContentCategory category) {
                _displayName = LevelManager.ContentCategoryName(category, isWorkflowEnabled);
                return;
            }
            if (_item is DataModel.CategoryBase @base) {
                _displayName = LevelManager.GeneralCategoryName(@base);
                return;
            }

            if (_item is DataModel.FlashContent flashItem && !flashItem.IsScreenFlush()) { //it is not screen flush
                _displayName = item.Name + " (Unsupported)";
            } else {
                _displayName = item.Name;
            }
        }

        public override string ToString() {
            return _displayName;
        }

        public int CompareTo(object value) {
            var wrappedValue = value as NameLevelValue;

            // A null or non-NameLevelValue argument returns -1, so this item sorts before it.
            if(wrappedValue == null) {
                return -1;
            }

            var cvalue = wrappedValue._item;

            if(_item is DataModel.ContentCategory) {
                return (cvalue is DataModel.ContentCategory) ? _item.Name.CompareTo(cvalue.Name) : -1;
            }

            if(_item is DataModel.CategoryBase) {
                if(cvalue is DataModel.ContentCategory) {
                    return 1;
                }
                return (cvalue is DataModel.CategoryBase) ? _item.Name.CompareTo(cvalue.Name) : -1;
            }

            // A plain item compared with any category returns 1, so plain items sort after all
            // categories.
            return (cvalue is DataModel.ContentCategory || cvalue is DataModel.CategoryBase) ? 1 : _item.Name.CompareTo(cvalue.Name);
        }
    }
}
