/*
 * Declares template serialization that writes through a DataWriter and reads through a DataReader.
 */
using DorraVex.Common;

namespace DorraVex.Core
{
	public interface ITempalteSerializable
	{
		void WriteTemplateData(DataWriter writer);
		void ReadTemplateData(DataReader reader);
	}
}
