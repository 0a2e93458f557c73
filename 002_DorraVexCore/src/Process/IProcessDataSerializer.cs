/*
 * Turns values into bytes and back in three ways: generically by type, by a ParameterValueType tag
 * that is reported on write and supplied on read, or, for composite objects, through index
 * metadata.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	interface IProcessDataSerializer
	{
		byte[] Serialize<T>(T value);

		byte[] Serialize(object value, out ParameterValueType parameterValueType);

		bool TrySerialize(ICompositeObject value, ICompositeObjectValuesMetadata metadata, out byte[] bytes);

		T Deserialize<T>(byte[] value);

		object Deserialize(byte[] value, ParameterValueType parameterValueType);

		ICompositeObject Deserialize(byte[] value, ICompositeObjectValuesMetadata metadata);
	}
}
