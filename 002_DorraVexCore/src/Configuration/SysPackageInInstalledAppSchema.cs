/*
 * Defines the SysPackageInInstalledApp schema, a link table between a package and an installed
 * application. InitializeColumns adds two indexed lookups after the base columns, each from an
 * overridable factory whose CreatedInSchemaUId and ModifiedInSchemaUId repeat this schema's UId.
 * CreateEntity returns a generic Entity bound to this schema rather than a typed class.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageInInstalledAppSchema

	/// <summary>
	/// Schema of the packages of installed applications (SysPackageInInstalledApp table).
	/// </summary>
	public class SysPackageInInstalledAppSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPackageInInstalledAppSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageInInstalledAppSchema(SysPackageInInstalledAppSchema source)
			: base(source) {
		}

		public SysPackageInInstalledAppSchema(SysPackageInInstalledAppSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The column factories below repeat this same UId in upper case. Guid parsing ignores
			// the letter case of the text.
			UId = new Guid("C5DA825E-81B7-44CF-B07E-A7D73474B98C");
			Name = "SysPackageInInstalledApp";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysPackageColumn());
			Columns.Add(CreateSysInstalledAppColumn());
		}

		/// <summary>
		/// An indexed lookup with the same ReferenceSchemaUId as the package lookups in the other
		/// schemas here.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("851ba44a-3eb3-57ec-ac92-06c82255976f"),
				Name = "SysPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("C5DA825E-81B7-44CF-B07E-A7D73474B98C"),
				ModifiedInSchemaUId = new Guid("C5DA825E-81B7-44CF-B07E-A7D73474B98C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The second end of the link, also indexed, so each row pairs one package with one
		/// installed application.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysInstalledAppColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("91D3EEB0-086C-4143-B671-DD2B77634D39"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("fcc2d4fe-25ff-5214-920c-f615f6606100"),
				Name = "SysInstalledApp",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("C5DA825E-81B7-44CF-B07E-A7D73474B98C"),
				ModifiedInSchemaUId = new Guid("C5DA825E-81B7-44CF-B07E-A7D73474B98C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// No typed entity exists for this schema, so a plain Entity receives this schema, and its
		/// two lookups are reached by column name.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysPackageInInstalledAppSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPackageInInstalledAppSchema(this, true);
		}

		#endregion

	}

	#endregion

}
