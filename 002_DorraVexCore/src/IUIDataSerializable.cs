/*
 * Declares UI data serialization, including writing a single named property.
 */
using DorraVex.Common;

namespace DorraVex.Core
{
	public interface IUIDataSerializable
	{
		void WriteUIData(DataWriter writer);
		void WriteUIPropertyData(DataWriter writer, string propertyName);
		void ReadUIData(DataReader reader);
	}
}
