namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents informaiton about a single Signage Attribute (e.g., Day, Date)
	/// </summary>
    public class SignageAttribute
    {
        public string Id
        {
            get{ return _id; }
            set{ _id = value; }
        }
        private string _id;
        public string Name
        {
            get{ return _name; }
            set{ _name = value; }
        }
        private string _name;
        public bool CanGroupBy
        {
            get{ return _canGroupBy; }
            set{ _canGroupBy = value; }
        }
        private bool _canGroupBy;
    }
}
