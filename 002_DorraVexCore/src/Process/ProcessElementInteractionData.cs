/*
 * Wraps JSON element data that holds one entity schema name under the "entitySchemaName" key,
 * starting either empty or from a serialized string.
 */
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	internal class ProcessElementInteractionData : JsonElementData
	{
		#region Constants: Private

		private const string EntitySchemaNamePropertyName = "entitySchemaName";
		#endregion

		#region Constructors: Internal

		internal ProcessElementInteractionData() {
		}

		internal ProcessElementInteractionData(string serializedValue) : base(serializedValue) {
		}
		#endregion

		#region Properties: Internal

		internal string EntitySchemaName {
			// Returns an empty string rather than null when the key is absent.
			get => GetValue(EntitySchemaNamePropertyName, defValue: string.Empty);
			set => Add(EntitySchemaNamePropertyName, value);
		}
		#endregion
	}
}
