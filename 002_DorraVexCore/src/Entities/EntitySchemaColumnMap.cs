using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorraVex.Core.Entities {

	#region Class: EntitySchemaColumnMap

	/// <summary>
	/// Represents a collection of the name's pair: the column in an entity schem and the value is converted to an entity schema column.
	/// </summary>
	[System.Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix",
		Justification = "Meets the specification")]
	public class EntitySchemaColumnMap : Dictionary<string, string> {

		/// <param name="info">The object that contains the information required to serialize the <see cref='EntitySchemaColumnMap'/>.</param>
		/// <param name="context">The <see cref='object'/> that indicates the source and destination for the serialized stream.</param>
		protected EntitySchemaColumnMap(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// The base constructor runs first, so this check only takes effect after base(info,
			// context) has returned.
			if (info == null) {
				throw new System.ArgumentNullException(nameof(info));
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaColumnMap"/> class.
		/// </summary>
		public EntitySchemaColumnMap(): base(System.StringComparer.Ordinal) { }
		
	}
	#endregion
}
