namespace DorraVex.Core
{
	#region Class: DataValueTypeGroup

	/// <summary>
	/// Data value type group.
	/// </summary>
	public class DataValueTypeGroup
	{
		#region Fields: Private

		/// <summary>
		/// Caption.
		/// </summary>
		private DorraVex.Common.LocalizableString _caption;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="DataValueTypeGroup"/> class.
		/// </summary>
		/// <param name="name"> Name. </param>
		public DataValueTypeGroup(string name) {
			Name = name;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Caption.
		/// </summary>
		public DorraVex.Common.LocalizableString Caption {
			get {
				// Lazily built on first read and cached, so the resource key uses Name as it is at
				// that moment; renaming afterwards leaves the cached caption unchanged.
				return _caption ?? (_caption = new DorraVex.Common.LocalizableString("DorraVex.Core",
					"DataValueTypeGroup." + Name + ".Caption"));
			}
			set {
				// Merges with the current field, not the getter, so before any read the merge
				// starts from null rather than the name-based resource.
				_caption = DorraVex.Common.LocalizableString.Merge(_caption, value);
			}
		}

		#endregion
	}

	#endregion
}
