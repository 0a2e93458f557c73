namespace DorraVex.Core.Configuration
{

	#region Class: SysBasePackageElement

	/// <summary>
	/// Package element record, which can be locked and marks whether it was changed.
	/// </summary>
	public class SysBasePackageElement : SysBasePackageDescriptor
	{

		#region Constructors: Public

		public SysBasePackageElement(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysBasePackageElement";
		}

		public SysBasePackageElement(SysBasePackageElement source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Whether the element is locked.
		/// </summary>
		public bool IsLocked {
			get => GetTypedColumnValue<bool>("IsLocked");
			set => SetColumnValue("IsLocked", value);
		}

		/// <summary>
		/// Whether the element was changed.
		/// </summary>
		public bool IsChanged {
			get => GetTypedColumnValue<bool>("IsChanged");
			set => SetColumnValue("IsChanged", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysBasePackageElement(this);
		}

		#endregion

	}

	#endregion

}
