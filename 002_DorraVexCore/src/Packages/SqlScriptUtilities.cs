/*
 * Gathers and looks up SQL script descriptors across a set of packages and orders scripts for
 * installation. Lookups scan the packages in the order given and return the first hit. The
 * aggregating methods flatten each package's SqlScripts into one list. OrderForInstall hands the
 * work to the topological sorter and turns its loop error into a script-specific exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	public static class SqlScriptUtilities
	{
		#region Methods: Private

		/// <summary>
		/// Matches a script when any entry in its DependsOnScripts has the given UId, and yields
		/// that script once even if it lists the UId twice.
		/// </summary>
		private static IEnumerable<SqlScriptDescriptor> GetScriptsThatDependByUId(IEnumerable<SqlScriptDescriptor> sqlScriptDescriptors, Guid uId) {
			return sqlScriptDescriptors.Where(s => s.DependsOnScripts.Any(d => d.UId == uId));
		}
		
		#endregion

		#region Methods: Internal

		internal static IEnumerable<SqlScriptDescriptor> GetScriptsThatDependByUId(IEnumerable<Package> packages, Guid uId) {
			var result = new List<SqlScriptDescriptor>();
			foreach (Package package in packages) {
				result.AddRange(GetScriptsThatDependByUId(package.SqlScripts, uId));
			}
			return result;
		}
		
		internal static IList<SqlScriptDescriptor> GetAllSqlScripts(IEnumerable<Package> packages) {
			var result = new List<SqlScriptDescriptor>();
			foreach (Package package in packages) {
				result.AddRange(package.SqlScripts);
			}
			return result;
		}
		
		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Returns the match from the first package in enumeration order, so when two packages hold
		/// the same UId the earlier one wins; returns null when none match.
		/// </summary>
		public static SqlScriptDescriptor FindSqlScriptByUId(IEnumerable<Package> packages, Guid uid) {
			foreach (Package package in packages) {
				SqlScriptDescriptor result = package.FindSqlScriptByUId(uid);
				if (result != null) {
					return result;
				}
			}
			return null;
		}

		public static SqlScriptDescriptor FindSqlScriptByName(IEnumerable<Package> packages, string sqlScriptName) {
			foreach (Package package in packages) {
				SqlScriptDescriptor result = package.FindSqlScriptByName(sqlScriptName);
				if (result != null) {
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the sorter's order reversed; a dependency loop is rethrown as
		/// SqlScriptLoopsException carrying the loop that was found.
		/// </summary>
		public static IEnumerable<SqlScriptDescriptor> OrderForInstall(this IList<SqlScriptDescriptor> source) {
			try {
				return ListGraphNodeUtilities.OrderByTopology(source).Reverse();
			} catch(TopologicalSorterLoopsException<SqlScriptDescriptor> e) {
				throw new SqlScriptLoopsException(e.Loop);
			}
		}
		
		#endregion
	}
}
