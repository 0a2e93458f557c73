/*
 * Declares the SysLicType value list. InitializeProperties sets its identity, parent and creating
 * package, and switches off Flags and AutoValues. InitializeItems then adds one item per
 * SysLicType member, and each item's value is the member's integer.
 */
namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysLicTypeSchema

	/// <summary>
	/// Value list of the licence types; the values are those of <see cref="SysLicType"/>.
	/// </summary>
	public class SysLicTypeSchema : ValueListSchema
	{

		#region Constructors: Public

		public SysLicTypeSchema(ValueListSchemaManager valueListSchemaManager)
			: base(valueListSchemaManager) {
		}

		public SysLicTypeSchema(SysLicTypeSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		public SysLicTypeSchema(SysLicTypeSchema source)
			: base(source) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("{fbf0632a-b7f3-43e7-b27d-682bbe8b93d7}");
			Name = "SysLicType";
			ParentSchemaUId = new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = false;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Values are cast from the enum, so Personal gets 0, Competitive 1 and Server 2.
			// Renumbering the enum changes the values stored here.
			Items.Add(new ValueListSchemaItem { Name = "Personal", Value = (int)SysLicType.Personal });
			Items.Add(new ValueListSchemaItem { Name = "Competitive", Value = (int)SysLicType.Competitive });
			Items.Add(new ValueListSchemaItem { Name = "Server", Value = (int)SysLicType.Server });
		}

		#endregion

	}

	#endregion

}
