using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// The general page of a company's properties: those of its location (name, platform, variables,
    /// resources) and, below them, its address.
    /// </summary>
    public class CompanyPropertiesControl : LocationPropertiesControl
    {
        readonly SimpleCompanyPropertiesControl.AddressRows _address;

        public CompanyPropertiesControl()
        {
            var table = AddTable();
            _address = new SimpleCompanyPropertiesControl.AddressRows(table);
            // Docked last (front of the z-order), so it sits below the location's fields.
            table.BringToFront();
            Height += table.GetPreferredSize(new System.Drawing.Size(Width, 0)).Height + 6;
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _address.Read((Company)value);
        }

        public override void Write(object value)
        {
            base.Write(value);
            _address.Write((Company)value);
        }
    }
}
