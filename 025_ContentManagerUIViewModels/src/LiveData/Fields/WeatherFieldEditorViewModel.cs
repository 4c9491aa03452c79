/*
 * Editor for a weather field, with text conversion, copy, delete and text editing turned off. Text
 * holds the field's name, loaded from WeatherFieldData.Name. IsCustomImage is true only when that
 * name equals "Image" exactly. ItemData builds a new WeatherFieldData filled by the inherited
 * AssignToItemData.
 */
using System;
using System.Drawing;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using Signage;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class WeatherFieldEditorViewModel : FieldEditorViewModel
    {
        #region Constants

        /// <summary>
        /// Names a weather field can carry. This class compares only ImageFieldName.
        /// </summary>
        public const string DayFieldName = "Day";
        public const string ImageFieldName = "Image";
        public const string TemperatureFieldName = "Temperature";
        public const string DescriptionFieldName = "Description";

        #endregion

        #region Constructors

        public WeatherFieldEditorViewModel(LayoutSettings settings) : base(settings)
        {
            Permissions.CanConvertText = false;
            Permissions.CanCopy = false;
            Permissions.CanDelete = false;
            Permissions.CanEditText = false;
        }

        #endregion

        #region Properties

        public override bool IsCustomImage => string.Equals(Text, ImageFieldName);

        public override FreeFormItemData ItemData
        {
            get
            {
                var result = new WeatherFieldData();

                AssignToItemData(result);
                return result;
            }
        }

        #endregion

        #region Methods

        protected override void AssignFromItemData(FreeFormItemData value)
        {
            base.AssignFromItemData(value);

            if (value is WeatherFieldData data)
            {
                Text = data.Name;
            }
        }

        #endregion
    }
}
