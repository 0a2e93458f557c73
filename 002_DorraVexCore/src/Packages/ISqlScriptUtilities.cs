/*
 * Declares deleting a named SQL script from a package given by UId.
 */
namespace DorraVex.Core.Packages
{
	using System;

	internal interface ISqlScriptUtilities
	{
		#region Methods: Public

		void DeleteSqlScript(Guid packageUId, string sqlScriptName);

		#endregion
	}
}
