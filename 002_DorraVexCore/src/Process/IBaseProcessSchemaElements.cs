/*
 * Enumerable set of process schema elements with lookup by unique identifier or by name, each in a
 * Find and a Get form.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	public interface IBaseProcessSchemaElements : IEnumerable<BaseProcessSchemaElement>
	{	
		BaseProcessSchemaElement FindByUId(Guid uid);
		
		BaseProcessSchemaElement GetByUId(Guid uid);
		
		BaseProcessSchemaElement FindByName(string name);
		
		BaseProcessSchemaElement GetByName(string name);
	}
}
