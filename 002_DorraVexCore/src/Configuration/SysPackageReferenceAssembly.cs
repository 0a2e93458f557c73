namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysPackageReferenceAssembly

	/// <summary>
	/// Assembly that a package references.
	/// </summary>
	public class SysPackageReferenceAssembly : SysBasePackageElement
	{

		#region Constructors: Public

		public SysPackageReferenceAssembly(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysPackageReferenceAssembly";
		}

		public SysPackageReferenceAssembly(SysPackageReferenceAssembly source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Full name of the assembly.
		/// </summary>
		public string FullName {
			get => GetTypedColumnValue<string>("FullName");
			set => SetColumnValue("FullName", value);
		}

		/// <summary>
		/// Assembly data.
		/// </summary>
		public Stream Data {
			get => GetStreamValue("Data");
			set => SetStreamValue("Data", value);
		}

		/// <summary>
		/// Whether the assembly is a .NET Standard assembly.
		/// </summary>
		public bool IsNetStandard {
			get => GetTypedColumnValue<bool>("IsNetStandard");
			set => SetColumnValue("IsNetStandard", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPackageReferenceAssembly(this);
		}

		#endregion

	}

	#endregion

}
