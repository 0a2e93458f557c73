/*
 * Extension shortcuts that fix the default value handed to WriteValue for each type. Strings use
 * null, Guids use Guid.Empty, ints use 0 and bools use false.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common.Data;

	public static class DataWriterUtils
	{
		/// <summary>
		/// Always passes true as the third argument of WriteObject.
		/// </summary>
		public static void WriteObject<TObject>(this IProcessExecutionDataWriter source, string name, TObject value)
				where TObject : class {
			source.WriteObject(name, value, true);
		}

		public static void Write(this IDataWriter source, string name, string value){
			source.WriteValue(name, value, null);
		}

		public static void Write(this IDataWriter source, string name, Guid value){
			source.WriteValue(name, value, default(Guid));
		}

		public static void Write(this IDataWriter source, string name, int value){
			source.WriteValue(name, value, 0);
		}

		public static void Write(this IDataWriter source, string name, bool value){
			source.WriteValue(name, value, false);
		}
	}

}
