using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// The company's name (required) and address: the project page of the new-install wizard.
    /// </summary>
    public class SimpleCompanyPropertiesControl : NamedEntityPropertiesControl
    {
        readonly AddressRows _address;

        public SimpleCompanyPropertiesControl()
        {
            _address = new AddressRows(Table);
            FitHeight(Table);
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

        /// <summary>The address text boxes of a location (a company's address), one row each.</summary>
        internal sealed class AddressRows
        {
            static readonly string[] Labels = { "Street &1:", "Street &2:", "Street &3:", "&City:", "S&tate:", "&ZIP:", "&Phone:", "&FAX:" };
            readonly TextBox[] _boxes;

            public AddressRows(TableLayoutPanel table)
            {
                _boxes = Labels.Select(label => AddRow(table, label, new TextBox())).ToArray();
            }

            public void Read(Location location)
            {
                string[] values = { location.Street1, location.Street2, location.Street3, location.City, location.State, location.ZIP, location.Phone, location.FAX };
                for (int i = 0; i < _boxes.Length; i++)
                {
                    _boxes[i].Text = values[i];
                }
            }

            public void Write(Location location)
            {
                location.Street1 = _boxes[0].Text;
                location.Street2 = _boxes[1].Text;
                location.Street3 = _boxes[2].Text;
                location.City = _boxes[3].Text;
                location.State = _boxes[4].Text;
                location.ZIP = _boxes[5].Text;
                location.Phone = _boxes[6].Text;
                location.FAX = _boxes[7].Text;
            }
        }
    }
}
