/*
 * Checks text values written to entity columns for XSS and turns a finding into an exception.
 * EntityXssDetector.Detect looks up each named column in the schema and runs the detector over
 * text columns only. It returns a result naming the first column with a finding. Calling
 * EnsureXssNotFound on that result throws EntityColumnValueXssException, which carries the schema
 * and column names. Detection is skipped when the options disable it or list the schema as
 * excluded.
 */
namespace DorraVex.Core.Entities.Validation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using global::Common.Logging;
	using Newtonsoft.Json;
	using DorraVex.Common;
	using DorraVex.Security;

	internal struct EntityColumnValue
	{
		public EntityColumnValue(string columnName, object value)
		{
			ColumnName = columnName;
			Value = value;
		}

		public string ColumnName { get; }
		
		public object Value { get; }
	}
	
	internal struct EntityColumnValueXssDetectionResult
	{
		public readonly bool IsXssDetected;
		
		public readonly EntitySchema Schema;
		
		public readonly EntitySchemaColumn Column;
		
		public readonly XssDetectionResult Result;
		
		internal EntityColumnValueXssDetectionResult(EntitySchema schema, EntitySchemaColumn column,
				XssDetectionResult result)
		{
			Schema = schema;
			Column = column;
			Result = result;
			// A finding is the inverse of the detector's IsClean flag; a default-constructed value
			// reports none, so EnsureXssNotFound does nothing for it.
			IsXssDetected = !result.IsClean;
		}
		
		/// <summary>
		/// Result with no schema or column, returned whenever detection is skipped or finds
		/// nothing.
		/// </summary>
		public static EntityColumnValueXssDetectionResult Cleanly()
		{
			return new EntityColumnValueXssDetectionResult(null, null, XssDetectionResult.Cleanly());
		}
		
		public static EntityColumnValueXssDetectionResult Create(EntitySchema schema, EntitySchemaColumn column,
				XssDetectionResult result)
		{
			return new EntityColumnValueXssDetectionResult(schema, column, result);
		}
		
		public void EnsureXssNotFound()
		{
			if (IsXssDetected)
			{
				throw new EntityColumnValueXssException(this.Schema, Column);
			}
		}
	}
	
	[Serializable]
	public class EntityColumnValueXssException : Exception
	{
		/// <summary>
		/// Restores the two names that GetObjectData writes; the keys must match in both places.
		/// </summary>
		protected EntityColumnValueXssException(SerializationInfo info, StreamingContext context)
				: base(info, context)
		{
			SchemaName = info.GetString("SchemaName");
			ColumnName = info.GetString("ColumnName");
		}

		public EntityColumnValueXssException(EntitySchema schema, EntitySchemaColumn column)
				: base(GetMessage(schema, column))
		{
			SchemaName = schema.Name;
			ColumnName = column.Name;
		}
		
		public string ColumnName { get; }
		
		public string SchemaName { get; }
		
		private static string GetMessage(EntitySchema schema, EntitySchemaColumn column)
		{
			// The message fills the localizable template with the column caption first, then the
			// schema caption.
			return StringUtilities.Format(
					new LocalizableString("DorraVex.Core", "Entities.Validation.EntityColumnValueXssException"),
					column.Caption, schema.Caption);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("SchemaName", SchemaName);
			info.AddValue("ColumnName", ColumnName);
		}
	}
	
	internal class EntityXssDetector : IEntityXssDetector
	{
		/// <summary>
		/// Settable so the logger can be replaced; the constructor assigns the default one.
		/// </summary>
		internal ILog Logger { get; set; }
		
		private readonly IXssDetector _xssDetector;
		
		private readonly UserConnection _connection;
		
		private readonly ExtendedXssDetectorOptions _options;
		
		/// <summary>
		/// Excluded schema names, matched regardless of case; a null list in the options gives an
		/// empty set.
		/// </summary>
		private readonly HashSet<string> _schemasToSkip;

		public EntityXssDetector(SystemUserConnection connection, IXssDetector detector,
				ExtendedXssDetectorOptions options)
		{
			_connection = connection;
			_xssDetector = detector;
			_options = options;
			IEnumerable<string> skipped = options.ExcludedSchemas;
			_schemasToSkip = new HashSet<string>(skipped ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
			Logger = LogManager.GetLogger<EntityXssDetector>();
		}

		public EntityColumnValueXssDetectionResult Detect(string schemaName, IEnumerable<EntityColumnValue> columnValues)
		{
			if (!_options.Enabled)
			{
				return EntityColumnValueXssDetectionResult.Cleanly();
			}
			if (_schemasToSkip.Contains(schemaName))
			{
				return EntityColumnValueXssDetectionResult.Cleanly();
			}
			// If the schema is not found, every column lookup gives null, so no value is checked
			// and the result has no finding.
			EntitySchema schema = _connection.EntitySchemaManager.FindInstanceByName(schemaName);
			foreach (var columnValue in columnValues)
			{
				EntitySchemaColumn column = schema?.Columns.FindByName(columnValue.ColumnName);
				// Only text-typed columns are checked; unknown column names and other types are
				// skipped.
				if (!(column?.DataValueType is TextDataValueType))
				{
					continue;
				}
				// The value is cast to string, so a non-string value in a text column throws
				// InvalidCastException.
				XssDetectionResult result = _xssDetector.Detect((string)columnValue.Value);
				if (result.IsClean)
				{
					continue;
				}
				// Stops at the first column with a finding and logs its schema, column and the
				// serialized result; later columns are not checked.
				string json = JsonConvert.SerializeObject(result);
				Logger.WarnFormat("XSS detected in \"{0}\".\"{1}\": {2}", schema.Name, column.Name, json);
				return EntityColumnValueXssDetectionResult.Create(schema, column, result);
			}
			return EntityColumnValueXssDetectionResult.Cleanly();
		}
	}
}
