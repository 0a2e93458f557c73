namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSettingsReferenceSchema

	/// <summary>
	/// Entity schema that a system setting refers to.
	/// </summary>
	public class SysSettingsReferenceSchema
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private EntitySchema _referenceSchema;

		#endregion

		#region Constructors: Public

		public SysSettingsReferenceSchema(UserConnection userConnection, Guid referenceSchemaUId) {
			_userConnection = userConnection;
			ReferenceSchemaUId = referenceSchemaUId;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the referenced entity schema.
		/// </summary>
		public Guid ReferenceSchemaUId {
			get;
			private set;
		}

		/// <summary>
		/// Referenced entity schema.
		/// </summary>
		public EntitySchema ReferenceSchema {
			get {
				return _referenceSchema ??
					(_referenceSchema = _userConnection.EntitySchemaManager.GetInstanceByUId(ReferenceSchemaUId));
			}
		}

		#endregion

	}

	#endregion

}
