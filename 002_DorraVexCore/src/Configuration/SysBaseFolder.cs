namespace DorraVex.Core.Configuration
{
	using System.IO;

	#region Class: SysBaseFolder

	/// <summary>
	/// Folder record: a nesting reference list record with search data.
	/// </summary>
	public class SysBaseFolder : SysHierarchicalLookup
	{

		#region Constructors: Public

		public SysBaseFolder(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysBaseFolder";
		}

		public SysBaseFolder(SysBaseFolder source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Search data.
		/// </summary>
		public Stream SearchData {
			get => GetStreamValue("SearchData");
			set => SetStreamValue("SearchData", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysBaseFolder(this);
		}

		#endregion

	}

	#endregion

}
