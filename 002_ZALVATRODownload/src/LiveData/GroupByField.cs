/*
 * Groups by one named field, read from the container's current event in the context's language
 * through ValueI18n; a null name throws.
 */
using System;
using ContentManager.DataModel;

namespace ZalvaTro.Download.LiveData
{
    internal class GroupByField : GroupByCriterion
    {
        public string FieldName { get; }

		public GroupByField(string fieldName)
        {
            FieldName = fieldName ?? throw new ArgumentNullException(nameof(fieldName));
        }

        public override string Value(LiveDataContainer container)
        {
            return container.Event.ValueI18n(FieldName, container.Context);
        }
    }
}
