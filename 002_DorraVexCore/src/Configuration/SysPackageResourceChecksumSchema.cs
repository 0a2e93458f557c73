/*
 * Defines the SysPackageResourceChecksum schema, which stores checksum text for a package, schema
 * and culture, together with a resource manager name and an IsChanged flag. InitializeProperties
 * sets the identity, and InitializeColumns appends six columns after the base ones, each from an
 * overridable factory. The three lookups are indexed and stamped with this schema's UId as their
 * creating and modifying schema. No typed entity is used, so CreateEntity returns a generic Entity
 * bound to this schema, and the clone methods go through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageResourceChecksumSchema

	/// <summary>
	/// Schema of the checksums of the resources of packages, by schema and culture (SysPackageResourceChecksum table).
	/// </summary>
	public class SysPackageResourceChecksumSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPackageResourceChecksumSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageResourceChecksumSchema(SysPackageResourceChecksumSchema source)
			: base(source) {
		}

		public SysPackageResourceChecksumSchema(SysPackageResourceChecksumSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("b33f0732-9f59-4542-a647-57391279d18f");
			Name = "SysPackageResourceChecksum";
			// The lowercase spelling of the parent UId that other schemas here write in upper
			// case. Guid parsing is case-insensitive, so both name the same parent.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		/// <summary>
		/// The order of the Add calls sets the column order: the three lookups first, then the two
		/// text columns and the flag.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysPackageColumn());
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateSysCultureColumn());
			Columns.Add(CreateResourceManagerColumn());
			Columns.Add(CreateChecksumColumn());
			Columns.Add(CreateIsChangedColumn());
		}

		/// <summary>
		/// A package lookup with the same ReferenceSchemaUId as the package columns of the other
		/// schemas here.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("eaf44f68-f7e2-5328-922b-ea4cdf12ebbb"),
				Name = "SysPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				ModifiedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// An indexed lookup to a schema row, one of the three keys each checksum row carries.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("8d062273-dd28-51cc-b9c6-9b208e3c2564"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				ModifiedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// This culture lookup is indexed, unlike the SysCulture column of SysPackageDataLczSchema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysCultureColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("FFC193E1-04BC-472B-BDC0-3333D1DF84E4"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("576a02ef-3040-5ece-85bd-957de51d3bc1"),
				Name = "SysCulture",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				ModifiedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A MediumText column, so the resource manager is stored as text rather than as a lookup.
		/// </summary>
		protected virtual EntitySchemaColumn CreateResourceManagerColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("ae743be2-14af-59fa-95af-9700b43b15a8"),
				Name = "ResourceManager",
				CreatedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				ModifiedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Checksum is kept as MediumText. The schema fixes no format or length for it beyond that
		/// type.
		/// </summary>
		protected virtual EntitySchemaColumn CreateChecksumColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("f4613fb4-bad1-5366-8f6c-f75f5d04c909"),
				Name = "Checksum",
				CreatedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				ModifiedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A Boolean flag with no default set in this factory.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsChangedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("f9cbb31a-f0f5-536c-9ee2-d1f984ace24e"),
				Name = "IsChanged",
				CreatedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				ModifiedInSchemaUId = new Guid("b33f0732-9f59-4542-a647-57391279d18f"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// A plain Entity given this schema. Callers read Checksum and the other values by column
		/// name.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysPackageResourceChecksumSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPackageResourceChecksumSchema(this, true);
		}

		#endregion

	}

	#endregion

}
