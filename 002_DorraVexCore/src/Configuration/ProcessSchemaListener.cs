namespace DorraVex.Core.Configuration
{
	#region Imports

	using System;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#endregion

	/// <summary>
	/// The process schema listener.
	/// </summary>
	[Serializable]
	public class ProcessSchemaListener : BaseProcessListener
	{

		#region Properties: Public

		/// <summary>
		/// Entity schema UId.
		/// </summary>
		public Guid EntitySchemaUId {
			get;
			set;
		}

		/// <summary>
		/// The process schema UId.
		/// </summary>
		public Guid ProcessSchemaId {
			get;
			set;
		}

		/// <summary>
		/// Process schema element UId.
		/// </summary>
		public Guid ProcessSchemaElementUId {
			get;
			set;
		}

		/// <summary>
		/// Is the element waiting for a random signal?
		/// </summary>
		public bool WaitingRandomSignal {
			get;
			set;
		}

		/// <summary>
		/// A message to handle.
		/// </summary>
		public string Signal {
			get;
			set;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// <inheritdoc cref="BaseProcessListener.Load"/>
		/// </summary>
		internal override void Load(IDataReader reader, DBTypeConverter dbTypeConverter, string defaultManagerName) {
			// Base fields are read first from the same reader row.
			base.Load(reader, dbTypeConverter, defaultManagerName);
			var value = reader["EntitySchemaUId"];
			// Only EntitySchemaUId is null-checked. Null or DBNull becomes Guid.Empty, while the
			// other Guid columns go straight to DBValueToGuid.
			EntitySchemaUId = DataTypeUtilities.GetIsNullOrDBNullValue(value)
				? Guid.Empty
				: dbTypeConverter.DBValueToGuid(value);
			ProcessSchemaId = dbTypeConverter.DBValueToGuid(reader["ProcessSchemaId"]);
			ProcessSchemaElementUId = dbTypeConverter.DBValueToGuid(
				reader["ProcessSchemaElementUId"]);
			WaitingRandomSignal = dbTypeConverter.DBValueToBool(reader["WaitingRandomSignal"]);
			// After Load, Signal is never null. A missing value becomes an empty string, which
			// ToString appends directly.
			Signal = DBUtilities.GetColumnValue<string>(reader, "Signal") ?? String.Empty;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// <inheritdoc cref="Object.ToString"/>
		/// </summary>
		public override string ToString() {
			// The element is labelled SchemaElementUId, and EntitySchemaUId is not printed.
			return string.Format("{0} ProcessSchemaId='{1}' ", nameof(ProcessSchemaListener), ProcessSchemaId)
				+ string.Format("SchemaElementUId='{0}' WaitingRandomSignal='{1}' ", ProcessSchemaElementUId,
					WaitingRandomSignal)
				+ "Signal='" + Signal + "'";
		}
		#endregion

	}
}
