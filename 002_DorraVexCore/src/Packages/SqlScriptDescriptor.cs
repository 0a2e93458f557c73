namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	/// <summary>
	/// Represents methods of storing information about database script in package file.
	/// </summary>
	[Serializable]
	public class SqlScriptDescriptor : Descriptor, IGraphNode
	{
		#region Fields: Private

		/// <summary>
		/// Created on first access through DependsOnScripts. Being a HashSet, it holds each script
		/// at most once.
		/// </summary>
		private ICollection<SqlScriptDescriptor> _dependsOnScripts;

		#endregion

		#region Constructors: Public

		public SqlScriptDescriptor()
		{
		}

		public SqlScriptDescriptor(Guid uid, string name) : base(uid, name) {}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Package file entity type.
		/// </summary>
		public override PackageStorageObjectType Type => PackageStorageObjectType.Script;

		/// <summary>
		/// Entity type of linked nodes for resolving tree of dependencies.
		/// </summary>
		public IGraphNode[] LinkedNodes =>
			DependsOnScripts.Cast<IGraphNode>().ToArray();

		/// <summary>
		/// Database engine type.
		/// </summary>
		public DBEngineType DBEngineType { get; set; }
		
		public SysPackageSqlScriptInstallType InstallType { get; set; }

		/// <summary>
		/// Collection of linked database scripts.
		/// </summary>
		public ICollection<SqlScriptDescriptor> DependsOnScripts => 
			_dependsOnScripts ?? (_dependsOnScripts = new HashSet<SqlScriptDescriptor>());

		#endregion

		#region Methods: Internal

		internal override bool CheckNameIsValidIdentifier(string name) => 
			StringUtilities.IsValidSqlScriptName(name);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Adds dependency to <paramref name="sqlScript" /> database script.
		/// </summary>
		/// <param name="sqlScript">Dependant database script.</param>
		public void AddDependency(SqlScriptDescriptor sqlScript) {
			// Casting to object forces a reference comparison, so a script never depends on itself
			// even if an == operator exists. Repeated scripts are ignored.
			if (((object)this == (object)sqlScript) || DependsOnScripts.Contains(sqlScript)) {
				return;
			}
			DependsOnScripts.Add(sqlScript);
		}

		/// <summary>
		/// Removes dependency from the database script.
		/// </summary>
		/// <param name="sqlScript">Dependant database script.</param>
		public void RemoveDependency(SqlScriptDescriptor sqlScript)
		{
			// Removing a script that is not in the set leaves it unchanged.
			DependsOnScripts.Remove(sqlScript);
		}

		#endregion

	}
}
