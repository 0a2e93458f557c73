/*
 * Describes the data a package carries for one entity schema: the schema it depends on, how it is
 * installed, and its columns. Columns can only be appended through AddColumn. Columns returns that
 * same list, so callers see later additions and keep insertion order.
 */
using System;

using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core.Packages;

namespace DorraVex.Core.Packages
{
	using global::Common.Logging;
	using ILog = global::Common.Logging.ILog;

	#region Class: PackageSchemaDataDescriptor

	/// <summary>
	/// Descriptor of entity schema data package.
	/// </summary>
	[Serializable]
	public class PackageSchemaDataDescriptor : Descriptor
	{

		#region Constructors: Public

		public PackageSchemaDataDescriptor() {
		}

		public PackageSchemaDataDescriptor(Guid uid, string name)
			: base(uid, name) {
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// The list keeps insertion order, and AddColumn checks neither for duplicates nor for
		/// null.
		/// </summary>
		private readonly IList<PackageSchemaDataColumnDescriptor> _columns =
			new List<PackageSchemaDataColumnDescriptor>();

		#endregion

		#region Properties: Public

		/// <inheritdoc cref="DorraVex.Core.Packages.PackageStorageObjectType" />
		public override PackageStorageObjectType Type {
			get {
				// This fixed type marks every instance as package data, whatever its schema or
				// columns.
				return PackageStorageObjectType.PackageData;
			}
		}

		/// <summary>
		/// Dependent schema object.
		/// </summary>
		public SchemaDescriptor Schema {
			get;
			set;
		}

		/// <summary>
		/// Installation type identifier.
		/// </summary>
		public SysPackageSchemaDataInstallType InstallType {
			get;
			set;
		}

		/// <summary>
		/// Column vector.
		/// </summary>
		public IEnumerable<PackageSchemaDataColumnDescriptor> Columns {
			get {
				return _columns;
			}
		}

		#endregion

		#region Methods: Public

		public void AddColumn(PackageSchemaDataColumnDescriptor dataColumn) {
			_columns.Add(dataColumn);
		}

		#endregion

	}

	#endregion

}
