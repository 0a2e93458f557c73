/*
 * Base for flow schema parts that write themselves as one object through a DataWriter and read
 * back through a DataReader. Subclasses supply only the property-level reads and writes.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using DorraVex.Common;

	#endregion

	internal abstract class FlowSchemaItem
	{
		internal void Write(DataWriter dataWriter, string name = null)
		{
			if (name.IsNotNullOrEmpty())
			{
				dataWriter.WriteStartObject(name);
			}
			else
			{
				dataWriter.WriteStartObject();
			}
			WriteProperties(dataWriter);
			dataWriter.WriteFinishObject();
		}

		protected abstract void ReadProperties(DataReader dataReader);

		protected abstract void WriteProperties(DataWriter dataWriter);

		internal void Read(DataReader dataReader)
		{
			dataReader.ReadInto();
			// Each named property goes to ReadProperties, and the reader then advances; an empty
			// name ends the object.
			while (dataReader.CurrentName.IsNotNullOrEmpty())
			{
				ReadProperties(dataReader);
				dataReader.Read();
			}
			dataReader.ReadOut();
		}
	}
}
