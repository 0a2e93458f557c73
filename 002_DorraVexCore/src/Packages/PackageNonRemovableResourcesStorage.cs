namespace DorraVex.Core.Packages
{

	using System.Collections.Generic;
	using System.Linq;

	#region Class: PackageNonRemovableResourcesStorage

	/// <summary>
	/// Хранилище исходного кода пакетов, по которому ведется разработка.
	/// </summary>
	public class PackageNonRemovableResourcesStorage : PackageFileStorage
	{

		#region Fields: Private

		/// <summary>
		/// Схемы пакетов, у которых задано имя пакета владельца.
		/// </summary>
		private IEnumerable<SchemaDescriptor> _movedSchemas;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор класса для заданной директории хранилища исходного кода.
		/// </summary>
		/// <param name="storageDirectoryPath">Путь к директории хранилища.</param>
		public PackageNonRemovableResourcesStorage(string storageDirectoryPath) : base(storageDirectoryPath) { }

		#endregion

		#region Properties: Private

		/// <summary>
		/// Схемы пакетов, у которых задано имя пакета владельца.
		/// </summary>
		private IEnumerable<SchemaDescriptor> MovedSchemas {
			get {
				// The moved-schema list is built lazily once and reused. Changes to Packages after
				// the first access are not reflected in it.
				return _movedSchemas ?? 
					(_movedSchemas = Packages.SelectMany(pkg => pkg.Schemas.Where(schema => !string.IsNullOrEmpty(schema.PreviousPackageName))));
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Меняет состояния дескрипторов ресурсов пакета.
		/// </summary>
		/// <param name="descriptors">Дескрипторы ресурсов пакета.</param>
		/// <param name="oldState">Текущее состояние.</param>
		/// <param name="newState">Новое состояние.</param>
		private void ChangePackageResourceDescriptorsState(IEnumerable<PackageResourceDescriptor> descriptors, 
			PackageStorageObjectState oldState, PackageStorageObjectState newState) {
			foreach (var descriptor in descriptors) {
				// Only descriptors currently in oldState change; descriptors in any other state
				// keep their state.
				if (descriptor.State == oldState) {
					descriptor.State = newState;
				}
			}
		}

		/// <summary>
		/// Проверяет, что ресурс со схемой будет удален в базе.
		/// </summary>
		/// <param name="schemaResource">Ресурс схемы.</param>
		/// <returns>Будет ли схема удалена.</returns>
		private bool IsResourceSchemaDeleted(SchemaResourceDescriptor schemaResource) {
			// A resource counts as deleted only when its own package lists a schema with the same
			// name in the Deleted state.
			return schemaResource.Package.Schemas.Any(schema => (schema.Name == schemaResource.Name) &&
				(schema.State == PackageStorageObjectState.Deleted));
		}

		/// <summary>
		/// Проверяет, что схема будет перемещена из пакета.
		/// </summary>
		/// <param name="schemaResource">Ресурс схемы.</param>
		/// <returns>Будет ли схема перемещена.</returns>
		private bool IsResourceSchemaMovedToAnotherPackage(SchemaResourceDescriptor schemaResource) {
			// A schema counts as moved when any package holds a schema with this name whose
			// previous package is this resource's package.
			return MovedSchemas.Any(schema => (schema.Name == schemaResource.Name) &&
				(schema.PreviousPackageName == schemaResource.Package.Name));
		}


		#endregion

		#region Methods: Internal

		/// <summary>
		/// Приводит статусы ресурсов пакета к промежуточному состоянию для разработки.
		/// </summary>
		internal override void ActualizePackageResourcesState() {
			foreach (var package in Packages) {
				// A deleted schema resource is restored to None unless its schema is deleted or
				// moved, so the file is kept during development.
				IEnumerable<SchemaResourceDescriptor> deletedSchemas = package.SchemaResources.Where(schemaResource => 
					(schemaResource.State == PackageStorageObjectState.Deleted) &&
					!IsResourceSchemaDeleted(schemaResource) && !IsResourceSchemaMovedToAnotherPackage(schemaResource));
				ChangePackageResourceDescriptorsState(deletedSchemas, PackageStorageObjectState.Deleted, PackageStorageObjectState.None);
				// All core resources are passed in, but only those in Deleted are reset to None.
				IEnumerable<CoreResourceDescriptor> deletedResources = package.CoreResources;
				ChangePackageResourceDescriptorsState(deletedResources, PackageStorageObjectState.Deleted, PackageStorageObjectState.None);
			}
			// The base class runs after the states are reset, so it sees the adjusted states.
			base.ActualizePackageResourcesState();
		}

		#endregion

	}

	#endregion

}
