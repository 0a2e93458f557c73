/*
 * Reports a database operation failure tied to one package SQL script, keeping that script's name
 * alongside the message and the causing exception.
 */
namespace DorraVex.Core.Packages
{
	using System;

	[Serializable]
	public class PackageDBStorageSqlScriptException : DorraVex.Common.DbOperationException
	{
		readonly string _sqlScriptName;

		public PackageDBStorageSqlScriptException(string scriptName, string message, Exception innerException)
			: base(message, innerException)
		{
			_sqlScriptName = scriptName;
		}

		public string SqlScriptName {
			get {
				return _sqlScriptName;
			}
		}

	}
}
