/*
 * Adds the group, text annotation and association artifact types to the supplied list of types
 * that a mixed artifact collection may hold.
 */
namespace DorraVex.Core.Process {
	using System.Collections.Generic;
	using DorraVex.Core.Configuration;

	public class ProcessSchemaArtifactTypesProvider
	{
		public static void GetMixedCollectionItemTypes(SysWorkspace workspace, ICollection<System.Type> itemTypes)
		{
			itemTypes.Add(typeof(ProcessSchemaGroup));
			itemTypes.Add(typeof(ProcessSchemaTextAnnotation));
			itemTypes.Add(typeof(ProcessSchemaAssociation));
		}

	}
}
