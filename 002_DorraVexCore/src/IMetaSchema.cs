/*
 * Declares a metadata schema that exposes its manager and initializes its created and modified
 * schema UIds.
 */
namespace DorraVex.Core
{
	public interface IMetaSchema : IMetaItem
	{

		IManager Manager { get; }

		void InitializeCreatedInSchemaUId();
		void InitializeModifiedInSchemaUId();
	}
}
