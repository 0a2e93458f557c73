namespace DorraVex.Core.Configuration
{

	#region Class: SysBaseLookup

	/// <summary>
	/// Base record of the reference lists: a Name, which displays the record, and a Description.
	/// </summary>
	public class SysBaseLookup : SysBaseEntity
	{

		#region Constructors: Public

		public SysBaseLookup(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysBaseLookup";
		}

		public SysBaseLookup(SysBaseLookup source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Description.
		/// </summary>
		public string Description {
			get => GetTypedColumnValue<string>("Description");
			set => SetColumnValue("Description", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysBaseLookup(this);
		}

		#endregion

	}

	#endregion

}
