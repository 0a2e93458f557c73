/*
 * Builds the exception raised when required columns of an entity have no values: the public
 * constructor formats a localized message from the column captions and keeps the columns for
 * callers to inspect.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using DorraVex.Common;

	#region Class: RequiredColumnsEmptyValuesException

	/// <summary>
	/// The exception thrown when required columns of an entity have no values.
	/// </summary>
	[Serializable]
	public class RequiredColumnsEmptyValuesException : Exception
	{

		#region Constructors: Protected

		protected RequiredColumnsEmptyValuesException(SerializationInfo info, StreamingContext context)
				: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public RequiredColumnsEmptyValuesException(IEnumerable<EntitySchemaColumn> columns)
				: base(GetMessage(columns)) {
			// ToList copies the columns into a new list, so later changes to the passed sequence
			// do not alter Columns.
			Columns = columns.ToList();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Required columns that have no values.
		/// </summary>
		public IReadOnlyList<EntitySchemaColumn> Columns { get; }

		#endregion

		#region Methods: Private

		private static string GetMessage(IEnumerable<EntitySchemaColumn> columns) {
			// For columns captioned Name and Email this gives "Name", "Email" with each caption
			// quoted; no columns give an empty string.
			string captions = string.Join(", ", columns.Select(column => "\"" + column.Caption + "\""));
			// The localizable string acts as the format pattern, and the caption list is its only
			// argument.
			return string.Format(new LocalizableString("DorraVex.Core",
				"Entity.Exception.RequiredColumnsEmptyValues"), captions);
		}

		#endregion

	}

	#endregion

}
