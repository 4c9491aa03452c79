/*
 * Base form whose Read and Write do nothing until a format-specific dialog overrides them.
 */
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.DataFormats
{
	public class DataFormatPropertiesPopulator : Form
	{
		public virtual void Read(DataFormat df)
		{
		}

		public virtual void Write(DataFormat df)
		{
		}

		public DynamicUrl DynamicUrl { get; set; }
	}
}
