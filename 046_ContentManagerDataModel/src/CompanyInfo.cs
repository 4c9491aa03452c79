namespace ContentManager.DataModel {
	using System;

	/// <summary>
	/// Holds a reference to the company without loading it. Useful with gaining awareness of open documents, etc.
	/// </summary>
	public class CompanyInfo {
		private string _name = String.Empty;
		private Guid _id = Guid.Empty;

		/// <summary>
		/// The default instance has Guid.Empty as its id and an empty name.
		/// </summary>
		public CompanyInfo()
		    : this(Guid.Empty)
		{
		}
		public CompanyInfo(Company c)
			: this(c.UniqueId, c.Name) {
		}
		public CompanyInfo(Guid id, string name) {
			Id = id;
			Name = name;
		}
		public CompanyInfo(Guid id) : this(id, String.Empty) {
		}

		public Guid Id { get { return _id; } set { _id = value; } }
		public string Name { get { return _name; } set { _name = value; } }
		public override string ToString() {
			return Name;
		}

		/// <summary>
		/// Identity is the Id alone, so two instances with the same id but different names are
		/// equal. GetHashCode uses only Id to match.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as CompanyInfo;
			return other != null && Id == other.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}

}
