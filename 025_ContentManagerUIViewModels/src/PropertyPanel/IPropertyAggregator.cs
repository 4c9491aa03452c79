using System.ComponentModel;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Describes things that allow takes data from multiple inputs/parts to create 
    /// one aggregated value. This is often used within the Property Panel, where 
    /// a user can select multiple fields and edit data attributes that are common for
    /// each object.
    /// </summary>
    public interface IPropertyAggregator : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets whether the property is a data model type.
        /// </summary>
        bool ChangeModel { get; }

        /// <summary>
        /// Gets whether the property affects the View.
        /// </summary>
        bool ChangeView { get; }

        /// <summary>
        /// Called to update this object to the values of the passed value
        /// </summary>
        /// <param name="newValue"></param>
        void Update(IPropertyAggregator newValue);

        /// <summary>
        /// Called to indicate that an aggregated part has somehow changed
        /// </summary>
        void PartChanged();

        /// <summary>
        /// Folds another part into this aggregate, so a multi-selection yields one combined value.
        /// Call it once per selected object. Update, by contrast, replaces the values outright, and
        /// PartChanged signals that an already aggregated part has changed.
        /// </summary>
        void Aggregate(IPropertyAggregator combineObject);
    }
}
