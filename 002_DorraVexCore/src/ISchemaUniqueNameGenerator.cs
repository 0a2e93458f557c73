/*
 * Declares generation of unique schema names and captions from a prefix, manager and workspace.
 */
using System;

namespace DorraVex.Core
{
	internal interface ISchemaUniqueNameGenerator
	{
		string CreateCaption(string prefix, string managerName, Guid workspaceId);
		string CreateName(string prefix, string managerName, Guid workspaceId);
	}
}
