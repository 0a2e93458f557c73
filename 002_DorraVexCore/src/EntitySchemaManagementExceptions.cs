namespace DorraVex.Core
{
    using System;
    using DorraVex.Core.Entities;
    using DorraVex.Common;

	/// <summary>
	/// Occurs when trying to search for a schema isn't across available managers.
	/// </summary>
	[Serializable]
	public class EntitySchemaNotFoundException : Exception
	{
		#region Fields: Private

		private const string ResourceManagerName = "DorraVex.Core";
		private const string ResourceItemKey = "ProcessSchemaGenerator.Exception.EntitySchemaNotFound";

		#endregion

		#region Constructor: Internal

		/// <summary>
		/// The localized message gets the schema UId as its only format argument.
		/// </summary>
		internal EntitySchemaNotFoundException(Guid entitySchemaUId)
			: base(string.Format(new LocalizableString(ResourceManagerName, ResourceItemKey), entitySchemaUId)) {
			EntitySchemaUId = entitySchemaUId;
		}

		#endregion

		#region Properties: Public

		public Guid EntitySchemaUId { get; }

		#endregion
	}

	/// <summary>
	/// Level of meta-data usage of an object in errors.
	/// In case an object schema column is not found during its parsing.
	/// </summary>
	[Serializable]
	public class EntitySchemaColumnNotFoundException : Exception
	{
		#region Fields: Private

		private const string ResourceManagerName = "DorraVex.Core";
		private const string ResourceItemKey = "ProcessSchemaGenerator.Exception.EntitySchemaColumnNotFound";

		#endregion

		#region Constructor: Internal

		/// <summary>
		/// Format arguments go in the order column path, schema name, schema UId, so the resource
		/// text placeholders must follow that order.
		/// </summary>
		internal EntitySchemaColumnNotFoundException(Guid entitySchemaUId, string entitySchemaName, string entityColumnMetaPath)
			: base(string.Format(new LocalizableString(ResourceManagerName, ResourceItemKey), entityColumnMetaPath, entitySchemaName, entitySchemaUId)) {
			EntitySchemaUId = entitySchemaUId;
			EntitySchemaName = entitySchemaName;
			EntityColumn = entityColumnMetaPath;
		}

		#endregion

		#region Properties: Public

		public Guid EntitySchemaUId { get; }

		public string EntitySchemaName { get; }

		public string EntityColumn { get; }

		#endregion
	}
}
