/*
 * Adds the default and after DCM transition types to the given item-type list, so a mixed
 * collection can hold both kinds.
 */
#region Usings

using System;
using System.Collections.Generic;
using DorraVex.Core.Configuration;

#endregion

namespace DorraVex.Core.DcmProcess
{
	#region Class: DcmSchemaTransitionsTypesProvider

	public class DcmSchemaTransitionsTypesProvider {

		#region Methods: Public

		public static void GetMixedCollectionItemTypes(SysWorkspace workspace, ICollection<Type> itemTypes) {
			itemTypes.Add(typeof(DefaultDcmSchemaElementTransition));
			itemTypes.Add(typeof(AfterDcmSchemaElementTransition));
		}

		#endregion
	}

	#endregion

}
