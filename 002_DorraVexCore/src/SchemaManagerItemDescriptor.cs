/*
 * Records whether metadata has been read: the base ReadMetaData sets IsInitialized, and the base
 * WriteMetaData writes nothing.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;

	public class SchemaManagerItemDescriptor: IMetaDataSerializable
	{

		public bool IsInitialized {
			get;
			internal set;
		}

		#region Methods: Public

		public virtual void ReadMetaData(DataReader reader) {
			IsInitialized = true;
		}

		public virtual void WriteMetaData(DataWriter writer) { }

		#endregion

	}
}
