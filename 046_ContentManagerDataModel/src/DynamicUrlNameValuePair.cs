/*
 * XML-serializable pair of a query name and its DynamicUrlValue, used by
 * DynamicUrl.SerializedNameValuePairs to store Query as an array.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	#region Class NameValuePair
	[Serializable]
	public class DynamicUrlNameValuePair
	{
		#region Construction
		/// <summary>
		/// The parameterless constructor lets XmlSerializer create instances.
		/// </summary>
		public DynamicUrlNameValuePair()
		{
		}

		public DynamicUrlNameValuePair(string name, DynamicUrlValue value)
		{
			this.Name = name;
			this.Value = value;
		}
		#endregion
		#region Properties
		public virtual string Name { get; set; }
		public virtual DynamicUrlValue Value { get; set; }
		#endregion
	}
	#endregion
}
