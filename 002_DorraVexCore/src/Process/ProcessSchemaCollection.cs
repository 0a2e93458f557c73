namespace DorraVex.Core.Process {
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// Represents a collection of process schemas.
	/// </summary>
	public class ProcessSchemaCollection : Collection<ProcessSchema> {
		/// <summary>
		/// Find ProcessSchema by UId.
		/// </summary>
		/// <param name="uid">The <see cref="ProcessSchema"/> unique identifier.</param>
		/// <returns>The <see cref="ProcessSchema"/> object that was found; otherwise null.</returns>
		public ProcessSchema FindByUId(Guid uid) {
			// Linear search; the first schema with the identifier wins, and null is returned when
			// none matches.
			foreach (ProcessSchema schema in this) {
				if (schema.UId == uid) {
					return schema;
				}
			}
			return null;
		}
	}
}
