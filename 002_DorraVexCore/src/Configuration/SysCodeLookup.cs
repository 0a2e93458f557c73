namespace DorraVex.Core.Configuration
{

	#region Class: SysCodeLookup

	/// <summary>
	/// Reference list record that also carries a Code, by which the code finds it.
	/// </summary>
	public class SysCodeLookup : SysBaseLookup
	{

		#region Constructors: Public

		public SysCodeLookup(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysCodeLookup";
		}

		public SysCodeLookup(SysCodeLookup source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Code.
		/// </summary>
		public string Code {
			get => GetTypedColumnValue<string>("Code");
			set => SetColumnValue("Code", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysCodeLookup(this);
		}

		#endregion

	}

	#endregion

}
