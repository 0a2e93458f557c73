/*
 * Two-way maps between integer indices and field types, record types and field names;
 * IProcessDataSerializer takes them for composite objects.
 */
namespace DorraVex.Core.Process
{
	using System;

	interface ICompositeObjectValuesMetadata
	{
		int GetFieldTypeIndex(Type type);
		
		int GetRecordTypeIndex(Type type);
		
		int GetFieldNameIndex(string filedValueKey);
		
		Type GetFieldType(int index);

		Type GetRecordType(int index);

		string GetFieldName(int nameIndex);
	}
}
