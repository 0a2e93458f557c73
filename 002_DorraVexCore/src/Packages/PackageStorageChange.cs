namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;

	#region Class: PackageStorageChange

	/// <summary>
	/// Package storage change.
	/// </summary>
	[Serializable]
	public class PackageStorageChange
	{
		/// <summary>
		/// Assigned per instance, independent of the item's UId, so two changes for one item still
		/// have distinct ids.
		/// </summary>
		private readonly Guid _id = Guid.NewGuid();

		private PackageStorageChangeCollection _items;

		#region Constructors: Internal

		internal PackageStorageChange(Descriptor descriptor)
			: this(descriptor.Name, descriptor.UId, descriptor.Type, descriptor.State) {
		}

		internal PackageStorageChange(SchemaResourceDescriptor resource)
			: this(resource.Name, resource.UId, resource.Type, resource.State) {
			// Schema resources are told apart by manager and culture as well as by name.
			CultureName = resource.CultureName;
			ManagerName = resource.ManagerName;
		}

		internal PackageStorageChange(CoreResourceDescriptor resource)
			: this(resource.Name, resource.UId, resource.Type, resource.State) {
			CultureName = resource.CultureName;
		}

		#endregion

		#region Constructors: Public

		public PackageStorageChange(string itemName, PackageStorageObjectType itemType, PackageStorageObjectState state) {
			// Rejects null and empty names; every other constructor funnels through here, so a
			// descriptor without a name throws.
			if (string.IsNullOrEmpty(itemName)) {
				throw new ArgumentNullOrEmptyException("itemName");
			}
			ItemName = itemName;
			ItemType = itemType;
			Type = state;
		}

		public PackageStorageChange(string itemName, Guid uid, PackageStorageObjectType itemType, PackageStorageObjectState state) : this(itemName, itemType, state) {
			UId = uid;
		}

		public Guid Id {
			get { return _id; }
		}

		#endregion;

		#region Properties: Public

		/// <summary>
		/// Gets global unique identifier of the item, associated with modified schema.
		/// </summary>
		public Guid UId { get; private set; }

		/// <summary>
		/// Gets the name of the item, associated with modified object.
		/// </summary>
		public string ItemName { get; private set; }

		/// <summary>
		/// Gets the type item, associated with modified object.
		/// </summary>
		public PackageStorageObjectType ItemType { get; private set; }

		/// <summary>
		/// Not set by any constructor, so it starts false.
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Gets or sets the type of change, associated with modified object.
		/// </summary>
		public PackageStorageObjectState Type { get; set; }

		/// <summary>
		/// Gets the set change items, associated with current package.
		/// </summary>
		public PackageStorageChangeCollection Items {
			// Created lazily on first access; reading Items on a leaf entry allocates an empty
			// collection.
			get { return _items ?? (_items = new PackageStorageChangeCollection());}
		}

		/// <summary>
		/// Gets or sets the name of the manager, associated with modified object.
		/// </summary>
		public string ManagerName { get; set; }

		/// <summary>
		/// Gets or sets the name of the culture, associated with modified object.
		/// </summary>
		public string CultureName { get; set; }

		#endregion
	}

	#endregion

	#region Class: PackageStorageChangeCollection

	[Serializable]
	public class PackageStorageChangeCollection : Collection<PackageStorageChange>
	{
		/// <summary>
		/// Matches on UId alone; entries built from a name without a UId all carry Guid.Empty and
		/// would match each other here.
		/// </summary>
		private PackageStorageChange Find(Guid uid) {
			return this.FirstOrDefault(item => item.UId == uid);
		}

		internal void AddChange(Descriptor descriptor) {
			// A change for an item inside a package is filed under that package's entry, so the
			// collection is two-level: packages at the top, their items in each package's Items.
			Descriptor baseDescriptor = descriptor.Package ?? descriptor;

			PackageStorageChange packageChange = ForceGetChangeItem(baseDescriptor);
			if (descriptor.Package != null) {
				// The item is looked up by UId only within its own package's list, so the same UId
				// in two packages yields two separate entries.
				PackageStorageChange change = packageChange.Items.ForceGetChangeItem(descriptor);
				if (change != null) {
					change.Type = descriptor.State;
				}
			}
			else {
				// A descriptor with no owning package is treated as the package itself, and its
				// state goes on the top-level entry.
				packageChange.Type = descriptor.State;
			}
		}

		internal void Add(Descriptor descriptor) {
			Add(new PackageStorageChange(descriptor));
		}

		/// <summary>
		/// Returns the existing entry for the descriptor's UId or appends a new one, so repeated
		/// calls never add duplicates by UId.
		/// </summary>
		internal PackageStorageChange ForceGetChangeItem(Descriptor descriptor) {
			var change = Find(descriptor.UId);
			if (change == null) {
				change = new PackageStorageChange(descriptor);
				Add(change);
			}
			return change;
		}
		
		/// <summary>
		/// Sets the type of the every change object in current collection with indicated
		/// <paramref name="changeType"/>.
		/// </summary>
		/// <param name="changeType">Type of the change.</param>
		public void SetChangeType(PackageStorageObjectState changeType) {
			// Recurses into each entry's Items, so the whole tree below this collection ends up
			// with the same state.
			foreach (PackageStorageChange change in this) {
				change.Type = changeType;
				change.Items.SetChangeType(changeType);
			}
		}

		/// <summary>
		/// Searches instance of the <see cref="PackageStorageChange"/> with indicated
		/// <paramref name="itemName"/>.
		/// </summary>
		/// <returns>Instance of the <see cref="PackageStorageChange"/> finded by
		/// indicated <paramref name="itemName"/>.</returns>
		public PackageStorageChange Find(string itemName) {
			foreach (PackageStorageChange change in this) {
				// Ordinal string comparison on the name only, ignoring item type; the first match
				// in insertion order wins.
				if (change.ItemName == itemName) {
					return change;
				}
			}
			return null;
		}

		/// <summary>
		/// Searches instance of the <see cref="PackageStorageChange"/> with indicated
		/// <paramref name="itemName"/> and <paramref name="itemType"/>.
		/// </summary>
		/// <returns>Instance of the <see cref="PackageStorageChange"/> finded by
		/// indicated <paramref name="itemName"/> and <paramref name="itemType"/>.</returns>
		public PackageStorageChange Find(string itemName, PackageStorageObjectType itemType) {
			foreach (PackageStorageChange change in this) {
				if (change.ItemName == itemName && change.ItemType == itemType) {
					return change;
				}
			}
			return null;
		}

		#region Methods: Public

		/// <summary>
		/// Adds change by package type and indicated by <paramref name="itemName"/>.
		/// </summary>
		/// <param name="itemName">Name of the changed package.</param>
		/// <param name="state">State of the changed package.</param>
		public void AddPackage(string itemName, PackageStorageObjectState state) {
			// Appends without checking for an existing entry, so calling it twice with one name
			// leaves two entries.
			Add(new PackageStorageChange(itemName, PackageStorageObjectType.Package, state));
		}

		/// <summary>
		/// Adds change by schema type and indicated by <paramref name="itemName"/>.
		/// </summary>
		/// <param name="itemName">Name of the changed package.</param>
		/// <param name="state">State of the changed package.</param>
		public void AddSchema(string itemName, PackageStorageObjectState state) {
			Add(new PackageStorageChange(itemName, PackageStorageObjectType.Schema, state));
		}

		/// <summary>
		/// Adds change by assembly type and indicated by <paramref name="itemName"/>.
		/// </summary>
		/// <param name="itemName">Name of the changed package.</param>
		/// <param name="state">State of the changed package.</param>
		public void AddAssembly(string itemName, PackageStorageObjectState state) {
			Add(new PackageStorageChange(itemName, PackageStorageObjectType.Assembly, state));
		}

		/// <summary>
		/// Adds change by SQL script type and indicated by <paramref name="itemName"/>.
		/// </summary>
		/// <param name="itemName">Name of the changed package.</param>
		/// <param name="state">State of the changed package.</param>
		public void AddSqlScript(string itemName, PackageStorageObjectState state) {
			Add(new PackageStorageChange(itemName, PackageStorageObjectType.SqlScript, state));
		}

		/// <summary>
		/// Adds change by schema data type and indicated by <paramref name="itemName"/>.
		/// </summary>
		/// <param name="itemName">Name of the changed package.</param>
		/// <param name="state">State of the changed package.</param>
		public void AddSchemaData(string itemName, PackageStorageObjectState state) {
			Add(new PackageStorageChange(itemName, PackageStorageObjectType.SchemaData, state));
		}

		/// <summary>
		/// Forces to get change by package name, and if instance are not finded creates new.
		/// </summary>
		/// <param name="itemName">Name of the changed package.</param>
		public PackageStorageChange ForceGetPackageByItemName(string itemName) {
			PackageStorageChange change = Find(itemName);
			if (change == null) {
				// A package created on demand starts as Changed, since something inside it is
				// about to be recorded.
				change = new PackageStorageChange(itemName, PackageStorageObjectType.Package, PackageStorageObjectState.Changed);
				Add(change);
			}
			return change;
		}

		#endregion
	}

	#endregion
}
