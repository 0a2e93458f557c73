namespace DorraVex.Core.Entities
{
	using System;
	using System.Runtime.Serialization;
	using DorraVex.Common;

	#region Class: SelectFromVirtualSchemaException

	/// <summary>
	/// The exception thrown when a query selects from a virtual entity schema, which has no table.
	/// </summary>
	[Serializable]
	public class SelectFromVirtualSchemaException : Exception
	{

		#region Constructors: Protected

		protected SelectFromVirtualSchemaException(SerializationInfo info, StreamingContext context)
				: base(info, context) {
			SchemaName = info.GetString("SchemaName");
		}

		#endregion

		#region Constructors: Public

		public SelectFromVirtualSchemaException(EntitySchema schema)
				: base(string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchemaQuery.Exception.SelectFromVirtualSchema"), schema.Name)) {
			SchemaName = schema.Name;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name of the virtual schema.
		/// </summary>
		public string SchemaName { get; }

		#endregion

		#region Methods: Public

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("SchemaName", SchemaName);
		}

		#endregion

	}

	#endregion

}
