/*
 * Virtual entity schema that shows the admin-unit schema limited to users. Both select builders
 * call their base version and then AND on a condition that SysAdminUnitTypeValue equals
 * SysAdminUnitType.User. When GlobalAppSettings.UseLocalizableFetchFromDB is off, CreateSelect
 * hands off to CreateSelectWithoutLocalization, and on either path the filter is added once.
 * InitializeProperties sets the schema's own UId and its parent schema UId after the base has run.
 * CreateEntity returns SysUserInfo entities, and Clone copies through the copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Entities;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities.Events;
	
	#region Class: SysUserInfoSchema

	/// <exclude/>
	[IsVirtual]
	public class SysUserInfoSchema : SysAdminUnitSchema
	{

		#region Constructors: Public
		
		public SysUserInfoSchema(DorraVex.Core.Entities.EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}
		public SysUserInfoSchema(SysUserInfoSchema source) : base(source) {
		}
		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// These run after the base call, so they replace any identifiers the base assigned.
			UId = new Guid("{86EF57FE-A218-4b7b-A86A-116A8826C9B0}");
			ParentSchemaUId = new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}");
		}
		#endregion


		#region Methods: Internal 

		internal override DorraVex.Core.DB.Select CreateSelect(UserConnection userConnection,
				IEnumerable<EntitySchemaColumn> columns, bool takeDisplayLookupValues,
				out EntitySchemaColumnMap columnMap, bool useAdminRights, Guid? localizationCultureId = default(Guid?)) {
			if (!GlobalAppSettings.UseLocalizableFetchFromDB) {
				// The localization culture id is dropped on this path because the builder without
				// localization takes none.
				return CreateSelectWithoutLocalization(userConnection, columns, takeDisplayLookupValues, out columnMap, useAdminRights);
			}
			var select = base.CreateSelect(userConnection, columns, takeDisplayLookupValues, out columnMap, useAdminRights, localizationCultureId);
			// The condition is qualified with this schema's Name, and the user type is passed as a
			// query parameter.
			select.AddCondition(Name, "SysAdminUnitTypeValue", LogicalOperation.And)
				.IsEqual(Column.Parameter(SysAdminUnitType.User));
			return select;
		}

		internal override DorraVex.Core.DB.Select CreateSelectWithoutLocalization(UserConnection userConnection,
				IEnumerable<EntitySchemaColumn> columns, bool takeDisplayLookupValues,
				out EntitySchemaColumnMap columnMap, bool useAdminRights) {
			var select = base.CreateSelectWithoutLocalization(userConnection, columns, takeDisplayLookupValues, out columnMap, useAdminRights);
			select.AddCondition(Name, "SysAdminUnitTypeValue", LogicalOperation.And)
				.IsEqual(Column.Parameter(SysAdminUnitType.User));
			return select;
		}
		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysUserInfo(userConnection);
		}

		public override object Clone() {
			return new SysUserInfoSchema(this);
		}
		#endregion

	}

	#endregion

}
