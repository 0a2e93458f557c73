/*
 * Throw helpers declared with a return type T so they can stand where a value is expected, such as
 * after ?? or in a conditional expression; they never return.
 */
using DorraVex.Core.Entities;
using System;

namespace DorraVex.Core.Process
{
	public static class ExceptionHelper
	{
		#region Methods: Public

		public static T ThrowSchemaColumnNotFoundException<T>(Guid schemaUId, string schemaName, string columnMetaPath) {
			throw new EntitySchemaColumnNotFoundException(schemaUId, schemaName, columnMetaPath);
		}

		public static T ThrowSchemaNotFoundException<T>(Guid schemaUId) {
			throw new EntitySchemaNotFoundException(schemaUId);
		}

		#endregion
	}
}
