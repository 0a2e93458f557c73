/*
 * Validates package contents (schemas, schema data and SQL scripts) and package dependency graphs,
 * and reports each problem as an error or warning event rather than throwing. Public entry points
 * wrap a chain of private Check methods in Validate or ValidateWithCollectingMessages. Those
 * wrappers subscribe temporary handlers to ItemValidationCheckFail and HierarchyValidationFail,
 * run the checks, unsubscribe, and return false if any error or hierarchy failure was raised. Fail
 * and Warn turn a resource name into a localized message and raise the event. Some state lives on
 * the instance across calls: duplicate-report hash sets, the lookup-value list, the reference-data
 * cache and the message cache.
 */
namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;

	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages.Exceptions;
	using DorraVex.IO;
	using Core = DorraVex.Core;

	#endregion

	#region Class: PackageValidator

	/// <summary>
	/// Package validator.
	/// </summary>
	public partial class PackageValidator : IPackageValidator
	{
		#region Constructors: Internal

		/// <summary>
		/// Initializes new instance of the <see cref="PackageValidator"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="packageUIdToIdMap">Dictionary of package UIds to package ids.</param>
		internal PackageValidator(Core.UserConnection userConnection,
			Dictionary<Guid, Guid> packageUIdToIdMap) : this(userConnection)
		{
			// A map passed here is used as is; otherwise the PackageUIdToIdMap property loads it
			// from the database on first access.
			_packageUIdToIdMap = packageUIdToIdMap;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes new instance of the <see cref="PackageValidator"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <exception cref="ArgumentNullOrEmptyException"><paramref name="userConnection"/> is null.</exception>
		public PackageValidator(Core.UserConnection userConnection) {
			// A null connection is rejected here, so every later use of _userConnection, including
			// WorkspaceId, can assume it is set.
			_userConnection = userConnection ?? throw new ArgumentNullOrEmptyException("userConnection");
		}

		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private PackageSchemaDataUtilities _schemaDataUtilities;
		/// <summary>
		/// Maps package UIds to database package ids; CheckPackageData indexes it directly, so a
		/// package missing from the map throws KeyNotFoundException.
		/// </summary>
		private Dictionary<Guid, Guid> _packageUIdToIdMap;
		/// <summary>
		/// Hash codes of (script name, package name) pairs already reported as duplicates; they are
		/// never cleared, so a pair is reported at most once while this validator instance lives.
		/// </summary>
		private HashSet<int> _duplicateSQLScriptInPackageHashCodes;
		private HashSet<int> _duplicateSchemaDataInPackageHashCodes;
		private IFile _fileWrapper;

		/// <summary>
		/// Lookup record ids already checked for the current column by CheckSchemaDataColumnValue;
		/// it is cleared before each use and at the end of each column, so it only removes repeats
		/// inside one column.
		/// </summary>
		private readonly List<Guid> _validatedLookupValues = new List<Guid>();
		/// <summary>
		/// Schema data texts from the database, keyed by reference schema UId and filled by
		/// FindReferenceSchemaData; CheckSchemaDataReferences clears it before and after each
		/// lookup column.
		/// </summary>
		private readonly Dictionary<Guid, Collection<string>> _schemaDataCache = new Dictionary<Guid, Collection<string>>();

		/// <summary>
		/// Managers whose schemas share one name space: a schema from one of them may not reuse a
		/// name held by a schema from the other (see GetCanSchemasHaveSameName).
		/// </summary>
		private readonly List<string> _managersInCommonSchemaNamespace = new List<string> {
			"SourceCodeSchemaManager", "EntitySchemaManager"
		};

		/// <summary>
		/// Cache of resolved localizable resource strings by resource name, so repeated failures of
		/// the same kind resolve the resource only once.
		/// </summary>
		private readonly Dictionary<string, string> _messages = new Dictionary<string, string>();

		#endregion

		#region Properties: Private

		/// <summary>
		/// Created on first use with the validator's connection and reused afterwards.
		/// </summary>
		private PackageSchemaDataUtilities SchemaDataUtilities =>
			_schemaDataUtilities ?? (_schemaDataUtilities = new PackageSchemaDataUtilities(_userConnection));

		private Guid WorkspaceId => _userConnection.Workspace.Id;

		/// <summary>
		/// Loaded from the database through PackageDBStorageUtilities on first access unless the
		/// internal constructor already supplied a map.
		/// </summary>
		private Dictionary<Guid, Guid> PackageUIdToIdMap {
			get {
				return _packageUIdToIdMap ?? (_packageUIdToIdMap =
					PackageDBStorageUtilities.GetPackageUIdToIdMap(_userConnection));
			}
		}

		/// <summary>
		/// Created lazily and kept for the instance's lifetime, together with the schema data set
		/// below.
		/// </summary>
		private HashSet<int> DuplicateSQLScriptInPackageHashCodes =>
			_duplicateSQLScriptInPackageHashCodes ?? (_duplicateSQLScriptInPackageHashCodes = new HashSet<int>());

		private HashSet<int> DuplicateSchemaDataInPackageHashCodes =>
			_duplicateSchemaDataInPackageHashCodes ?? (
				_duplicateSchemaDataInPackageHashCodes = new HashSet<int>());

		#endregion

		#region Properties: Internal

		/// <summary>
		/// The setter replaces the file abstraction used by GetIsPackageValid; without it, a
		/// FileWrapper is created on first read.
		/// </summary>
		internal IFile FileWrapper {
			get => _fileWrapper ?? (_fileWrapper = new DorraVex.Common.IO.FileWrapper());
			set => _fileWrapper = value;
		}

		#endregion

		#region Events: Public

		/// <inheritdoc/>
		public event EventHandler<ItemTypeValidationEventArgs> ItemTypeValidationStart;

		private void OnItemTypeValidationStart(PackageStorageObjectType itemType) {
			ItemTypeValidationStart?.Invoke(this, new ItemTypeValidationEventArgs(itemType));
		}

		/// <inheritdoc/>
		public event EventHandler<ItemTypeValidationEventArgs> ItemTypeValidationFinish;

		private void OnItemTypeValidationFinish(PackageStorageObjectType itemType) {
			ItemTypeValidationFinish?.Invoke(this, new ItemTypeValidationEventArgs(itemType));
		}

		/// <inheritdoc/>
		public event EventHandler<ItemValidationEventArgs> ItemValidationStart;

		private void OnItemValidationStart(Descriptor item) {
			ItemValidationStart?.Invoke(this, new ItemValidationEventArgs(item));
		}

		/// <inheritdoc/>
		public event EventHandler<ItemValidationEventArgs> ItemValidationFinish;

		private void OnItemValidationFinish(Descriptor item) {
			ItemValidationFinish?.Invoke(this, new ItemValidationEventArgs(item));
		}

		/// <inheritdoc/>
		public event EventHandler<ItemValidationCheckFailEventArgs> ItemValidationCheckFail;

		/// <summary>
		/// Every Fail and Warn call, and the direct reports of SQL validation errors, end here; the
		/// handlers that Validate and ValidateWithCollectingMessages attach are what turn these
		/// events into a false result and a filled message collection.
		/// </summary>
		private void OnItemValidationCheckFail(Descriptor item, MessageType messageType, string message) {
			var resultMessage = new ResultMessage(messageType, message);
			var validationMessage = new ItemValidationMessage(item, resultMessage);
			ItemValidationCheckFail?.Invoke(this, new ItemValidationCheckFailEventArgs(validationMessage));
		}

		#endregion

		#region Events: Public

		/// <inheritdoc/>
		public event EventHandler<HierarchyValidationFailEventArgs> HierarchyValidationFail;
		/// <summary>
		/// Used for failures tied to the package set rather than a single item; any such event
		/// makes the enclosing Validate return false, whatever the message type.
		/// </summary>
		private void OnHierarchyValidationFail(Exception exception) {
			HierarchyValidationFail?.Invoke(this, new HierarchyValidationFailEventArgs(exception));
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Builds a readable cycle by repeating the first package at the end; for a loop A, B, C
		/// the text is "A--&gt;B--&gt;C--&gt;A".
		/// </summary>
		private static string CreatePackageDependencyLoopInfo(TopologicalSorterLoopsException<Package> e) {
			return string.Join("-->", e.Loop.Select(package => package.Name)) + "-->" + e.Loop.First().Name;
		}

		/// <summary>
		/// Collects every reported message, warnings included, into messages, while the returned
		/// flag comes from Validate and so reflects errors and hierarchy failures only; the
		/// collecting handler is removed even if the action throws.
		/// </summary>
		private bool ValidateWithCollectingMessages(ICollection<ItemValidationMessage> messages, Action action) {
			var handler = new EventHandler<ItemValidationCheckFailEventArgs>((sender, e) => {
				messages.Add(e.ValidationMessage);
			});
			ItemValidationCheckFail += handler;
			try {
				return Validate(action);
			} finally {
				ItemValidationCheckFail -= handler;
			}
		}

		/// <summary>
		/// The flag lives in a closure shared by both handlers; warnings leave it true, and any
		/// error or hierarchy failure sets it false. Calls nest: an inner Validate adds its own
		/// handlers next to the outer ones, so one error both stops the inner step and fails the
		/// outer run.
		/// </summary>
		private bool Validate(Action action) {
			bool validationSuccess = true;
			var itemValidationCheckFailHandler = new EventHandler<ItemValidationCheckFailEventArgs>((sender, e) => {
				if (e.ValidationMessage.Message.MessageType == MessageType.Error) {
					validationSuccess = false;
				}
			});
			var hierarchyValidationFailHandler = new EventHandler<HierarchyValidationFailEventArgs>((sender, e) => {
				validationSuccess = false;
			});
			ItemValidationCheckFail += itemValidationCheckFailHandler;
			HierarchyValidationFail += hierarchyValidationFailHandler;
			try {
				// An exception from the action is not caught; the finally block only removes the
				// handlers before it propagates.
				action.Invoke();
			} finally {
				ItemValidationCheckFail -= itemValidationCheckFailHandler;
				HierarchyValidationFail -= hierarchyValidationFailHandler;
			}
			return validationSuccess;
		}

		/// <summary>
		/// Fail reports an error and Warn reports a warning; both build the text from the resource
		/// name and format arguments through GetLocalizableMessage.
		/// </summary>
		private void Fail(Descriptor descriptor, string resourceItemName, params object[] values) {
			string message = GetLocalizableMessage(resourceItemName, values);
			OnItemValidationCheckFail(descriptor, MessageType.Error, message);
		}

		private void Warn(Descriptor descriptor, string resourceItemName, params object[] values) {
			string message = GetLocalizableMessage(resourceItemName, values);
			OnItemValidationCheckFail(descriptor, MessageType.Warning, message);
		}

		/// <summary>
		/// The LocalizableString is converted to a string when stored, and the cached text is then
		/// used as a composite format string, so the values fill its {0}, {1} placeholders in
		/// order.
		/// </summary>
		private string GetLocalizableMessage(string resourceItemName, object[] values) {
			if (!_messages.TryGetValue(resourceItemName, out string message)) {
				message = new LocalizableString("DorraVex.Core", resourceItemName);
				_messages.Add(resourceItemName, message);
			}
			return string.Format(message, values);
		}

		/// <summary>
		/// Compares UIds rather than references, so two distinct objects for the same package still
		/// count as a self dependency; the message is reported as a loop such as "A --&gt; A".
		/// </summary>
		private void CheckNoSelfDependency(Package currentPackage, Package dependOnPackage) {
			if (currentPackage.UId == dependOnPackage.UId) {
				string message = currentPackage.Name + " --> " + dependOnPackage.Name;
				Fail(currentPackage, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Package) + "." +
						nameof(ValidateMessage.Package.PackagesHaveLoop), message);
			}
		}
		private void CheckNoDependencyOnCustom(Package currentPackage, Package dependOnPackage) {
			// The custom package UId is read through WorkspaceUtilities on each call; depending on
			// that package is reported as an error on the current package.
			Guid customId = WorkspaceUtilities.GetCustomPackageUId(_userConnection);
			if (dependOnPackage.UId == customId) {
				Fail(currentPackage, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Package) + "." +
						nameof(ValidateMessage.Package.CustomPackage), dependOnPackage.Name);
			}
		}

		private void CheckNoCircularDependency(Package currentPackage, Package dependOnPackage,
			IEnumerable<Package> packages) {

			// Adds the edge to the in-memory model before the cycle check, and nothing here
			// removes it afterwards, so the package object keeps the new dependency whether or not
			// a loop is found.
			currentPackage.AddDependency(dependOnPackage);
			CheckNoCircularDependencies(packages);
		}

		private void CheckNoCircularDependencies(IEnumerable<Package> packages) {
			try {
				// The sorted result is discarded; the call is made only so that the topological
				// sort throws when the dependency graph has a loop.
				packages.ToList().OrderByTopology();
			} catch (TopologicalSorterLoopsException<Package> e) {
				string message = CreatePackageDependencyLoopInfo(e);
				// The error is attached to the first package in the reported loop.
				Fail(e.Loop.First(), nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Package) + "." +
						nameof(ValidateMessage.Package.PackagesHaveLoop), message);
			}
		}

		/// <summary>
		/// Depth-first walk over DependsOn: true when toPackage is fromPackage itself or is
		/// reachable through any chain of dependencies, for example A depends on B and B on C, so A
		/// reaches C.
		/// </summary>
		private bool GetIsPackageAccessible(Package fromPackage, Package toPackage) {
			return fromPackage == toPackage ||
				fromPackage.DependsOn.Any(a => GetIsPackageAccessible(a, toPackage));
		}

		/// <summary>
		/// Returns every package in the storage that reaches basePackage through its dependencies,
		/// basePackage included, so these are the packages that could be affected by a change to
		/// basePackage.
		/// </summary>
		private Collection<Package> GetDownPackages(Package basePackage, PackageStorage storage) {
			var downPackages = new Collection<Package>();
			foreach (var package in storage.Packages) {
				if (!GetIsPackageAccessible(package, basePackage)) {
					continue;
				}
				downPackages.Add(package);
			}
			return downPackages;
		}

		/// <summary>
		/// Each load error recorded against a package descriptor is reported as a hierarchy
		/// failure; errors tied to other descriptor types are ignored here.
		/// </summary>
		private void CheckPackageStorageHasNoExceptionsInPackages(PackageStorage packageStorage) {
			packageStorage.ItemErrors
				.Where(storageError => storageError.Descriptor is Package)
				.Select(storageError => storageError.Exception)
				.ForEach(OnHierarchyValidationFail);
		}

		/// <summary>
		/// Every package name that a source package depends on must be present among the source or
		/// target package names; for example, if the source needs A and B and only A is installed,
		/// one failure is raised for B.
		/// </summary>
		private void CheckPackageDependenciesByPackageNames(
			IEnumerable<Package> sourcePackages,
			IEnumerable<Package> targetPackages) {
			var requiredPackageNames = new HashSet<string>();
			sourcePackages.ForEach(package => requiredPackageNames.AddRange(package.GetDependsOnPackageNames()));
			var installedPackageNames = new HashSet<string>();
			installedPackageNames.AddRange(sourcePackages.Select(package => package.Name));
			installedPackageNames.AddRange(targetPackages.Select(package => package.Name));
			var dependenciesNamesDiff = requiredPackageNames.Except(installedPackageNames);
			if (!dependenciesNamesDiff.IsEmpty()) {
				foreach (var packageName in dependenciesNamesDiff) {
					var exception = new InvalidPackageDependencyException(new LocalizableString(
									string.Format(new LocalizableString("DorraVex.Core",
											"PackageDBStorage.Exception.DependedPackageNameNotFound"),
										packageName).ToString()));
					OnHierarchyValidationFail(exception);
				}
			}
		}

		private void CheckPackageSchemas(Package package, PackageStorage packageStorage,
				PackageValidationOptions options) {
			OnItemTypeValidationStart(PackageStorageObjectType.Schema);
			// The package hierarchy is computed at most once and only when a non-deleted schema
			// needs it for the lookup column check.
			var lazyAbovePackages = new Lazy<IReadOnlyCollection<Package>>(
				() => packageStorage.GetPackageHierarchy(package.Name));
			foreach (SchemaDescriptor schemaDescriptor in package.Schemas) {
				if (schemaDescriptor.IsDeleted) {
					continue;
				}
				OnItemValidationStart(schemaDescriptor);
				CheckSchema(schemaDescriptor, packageStorage, options);
				// With hierarchy validation on, lookup columns must reference schemas from
				// packages above this one (shouldHavePackageDependencies is true).
				if (options.ValidateElementsHierarchy) {
					CheckNoLookupColumnsBroken(package, lazyAbovePackages.Value, schemaDescriptor, true);
				}
				OnItemValidationFinish(schemaDescriptor);
			}
			OnItemTypeValidationFinish(PackageStorageObjectType.Schema);
		}

		/// <summary>
		/// Checks source schemas against the composed target packages: deleted schemas must not
		/// leave live derived schemas, and the others must not collide by name or break the module
		/// hierarchy rule.
		/// </summary>
		private void CheckPackageSchemas(IEnumerable<SchemaDescriptor> schemas, IEnumerable<Package> packages,
				PackageValidationOptions options) {
			OnItemTypeValidationStart(PackageStorageObjectType.Schema);
			foreach (SchemaDescriptor sourceSchema in schemas) {
				OnItemValidationStart(sourceSchema);
				if (sourceSchema.IsDeleted) {
					CheckDeletedSchemaHasNoDerived(sourceSchema);
				} else {
					CheckNoSchemaNameConflict(sourceSchema, packages, options);
					CheckSchemaCanBePartOfHierarchy(sourceSchema);
				}
				OnItemValidationFinish(sourceSchema);
			}
			OnItemTypeValidationFinish(PackageStorageObjectType.Schema);
		}

		/// <summary>
		/// Reads the raw SchemaType property value as text; callers parse it into
		/// ClientUnitSchemaType.
		/// </summary>
		private bool TryGetSchemaTypeValue(SchemaDescriptor schema, out string schemaTypeValue) {
			return schema.Properties.TryGetValue(nameof(ClientUnitSchema.SchemaType), out schemaTypeValue);
		}

		/// <summary>
		/// Reports a schema when its own package holds another schema with the same name and
		/// manager whose UId sorts lower as an ordinal string, so of a pair only the later-sorting
		/// one is flagged. Single and SingleOrDefault throw when more than one element matches.
		/// </summary>
		private void CheckSchemaHasNoDuplicatesInPackage(
			SchemaDescriptor schema,
			IEnumerable<Package> packages) {

			SchemaDescriptor duplicate = packages.Single(package => package.UId == schema.Package.UId).Schemas
				.SingleOrDefault(s =>
					string.Compare(s.UId.ToString(), schema.UId.ToString(), StringComparison.Ordinal) < 0 &&
					s.Name == schema.Name &&
					s.ManagerName == schema.ManagerName);

			if (duplicate != null) {
				Fail(schema, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Schema) + "." +
						nameof(ValidateMessage.Schema.SchemaHasDoublesInStorage),
					duplicate.Package.Name, duplicate.Caption, duplicate.UId);
			}
		}

		private void CheckSchema(SchemaDescriptor schema, PackageStorage packageStorage,
				PackageValidationOptions options) {
			// The parent check runs in its own Validate so that, if the parent is missing or
			// deleted, the accessibility and name checks are skipped for this schema.
			bool canContinue = Validate(() => {
				CheckSchemaParentExistsAndIsNotDeleted(schema, packageStorage);
			});
			if (canContinue) {
				if (options.ValidateElementsHierarchy) {
					CheckSchemaParentPackageIsAccessible(schema);
				}
				CheckNoSchemaNameConflict(schema, packageStorage.Packages, options);
			}
		}

		/// <summary>
		/// Only a parent with a non-empty UId is checked; a parent missing from the storage and a
		/// parent marked deleted give different errors.
		/// </summary>
		private void CheckSchemaParentExistsAndIsNotDeleted(SchemaDescriptor schema, PackageStorage packageStorage) {
			SchemaDescriptor parent = schema.Parent;
			if (parent != null && !GuidUtilities.IsEmpty(parent.UId)) {
				SchemaDescriptor parentFromStorage = packageStorage.FindSchemaByUId(parent.UId);
				if (parentFromStorage == null) {
					Fail(schema, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.Schema) + "." +
							nameof(ValidateMessage.Schema.SchemaHaveNoParentInStorage), parent.Name, parent.UId);
				} else if (parentFromStorage.IsDeleted) {
					Fail(schema, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.Schema) + "." +
							nameof(ValidateMessage.Schema.SchemaIsDeleted), parent.Name, parent.UId);
				}
			}
		}

		/// <summary>
		/// A schema without a parent passes; otherwise the schema's package must reach the parent's
		/// package through its dependencies.
		/// </summary>
		private void CheckSchemaParentPackageIsAccessible(SchemaDescriptor schema) {
			SchemaDescriptor parent = schema.Parent;
			if (parent == null) {
				return;
			}
			Package schemaPackage = schema.Package;
			Package parentPackage = parent.Package;
			if (!GetIsPackageAccessible(schemaPackage, parentPackage)) {
				Fail(schema, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Schema) + "." +
						nameof(ValidateMessage.Schema.ParentIsNotAccessible),
					parent.Name, parentPackage.Name, schema.Name, schema.Package.Name);
			}
		}

		/// <summary>
		/// Applies only to new client unit schemas that have a parent and a SchemaType value that
		/// parses; such a schema fails only when its type is rejected by
		/// SchemaOfTypeCanBePartOfHierarchy.
		/// </summary>
		private void CheckSchemaCanBePartOfHierarchy(SchemaDescriptor schema) {
			if (!schema.IsNew) {
				return;
			}
			if (schema.ManagerName != nameof(ClientUnitSchemaManager)) {
				return;
			}
			if (schema.Parent == null) {
				return;
			}
			if (!TryGetSchemaTypeValue(schema, out var schemaTypeValue)) {
				return;
			}
			if (!Enum.TryParse(schemaTypeValue, out ClientUnitSchemaType schemaType)) {
				return;
			}
			if (SchemaOfTypeCanBePartOfHierarchy(schemaType)) {
				return;
			}
			Fail(schema, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
				nameof(ValidateMessage.Schema) + "." +
				nameof(ValidateMessage.Schema.SubstitutionOfModulesIsNotAllowed));
		}

		/// <summary>
		/// Same names are allowed only when the managers differ and they are not both in the shared
		/// name space; for example, a SourceCodeSchemaManager schema and an EntitySchemaManager
		/// schema cannot share a name, but an EntitySchemaManager schema and a
		/// ClientUnitSchemaManager schema can.
		/// </summary>
		private bool GetCanSchemasHaveSameName(SchemaDescriptor schema, SchemaDescriptor targetSchema) {
			return schema.ManagerName != targetSchema.ManagerName
				&& (!_managersInCommonSchemaNamespace.Contains(schema.ManagerName)
					|| !_managersInCommonSchemaNamespace.Contains(targetSchema.ManagerName));
		}

		private void CheckNoSchemaNameConflict(SchemaDescriptor schema, IEnumerable<Package> packages,
				PackageValidationOptions options) {
			// A replacing schema is expected to share its parent's name, so only duplicates inside
			// its own package are checked for it.
			if (schema.ExtendParent) {
				CheckSchemaHasNoDuplicatesInPackage(schema, packages);
				return;
			}
			// Hierarchy-only runs skip the storage-wide name search.
			if (options.ValidateHierarchyOnly) {
				return;
			}
			foreach (Package package in packages) {
				foreach (SchemaDescriptor existingSchemaDescriptor in package.Schemas) {
					if (existingSchemaDescriptor.IsDeleted ||
						existingSchemaDescriptor.ExtendParent) {
						continue;
					}
					// The error is raised on the existing schema, not on the one being checked;
					// deleted and replacing schemas, and the schema itself by UId, never count as
					// conflicts.
					if (existingSchemaDescriptor.Name == schema.Name && existingSchemaDescriptor.UId != schema.UId &&
						!GetCanSchemasHaveSameName(existingSchemaDescriptor, schema)) {
						Fail(existingSchemaDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
								nameof(ValidateMessage.Schema) + "." +
								nameof(ValidateMessage.Schema.SchemaHasDoublesInStorage),
							existingSchemaDescriptor.Package.Name, existingSchemaDescriptor.Caption,
							existingSchemaDescriptor.UId);
					}
				}
			}
		}

		/// <summary>
		/// Fails when any derived schema is still live; the message lists those schemas' package
		/// names, each in double quotes and separated by commas.
		/// </summary>
		private void CheckDeletedSchemaHasNoDerived(SchemaDescriptor schema) {
			if (!schema.IsDeleted) {
				return;
			}
			if (schema.DerivedSchemas.Any(derivedSchema => !derivedSchema.IsDeleted)) {
				string dependentPackageNames =
					string.Join(", ", schema.DerivedSchemas.Where(derivedSchema => !derivedSchema.IsDeleted)
						.Select(derivedSchema => "\"" + derivedSchema.Package.Name + "\""));
				Fail(schema, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Schema) + "." +
						nameof(ValidateMessage.Schema.DeletedSchemaHasDerived),
					schema.Package.Name, schema.Name, dependentPackageNames);
			}
		}

		private void CheckEntityLookupColumns(Package currentPackage, IReadOnlyCollection<Package> toPackages,
				SchemaDescriptor schemaDescriptor, bool shouldHavePackageDependencies,
				EntitySchema entitySchema) {
			foreach (EntitySchemaColumn column in entitySchema.Columns) {
				// Only lookup columns declared in this schema are checked; inherited ones belong
				// to the parent schema.
				if (!column.IsLookupType || column.IsInherited) {
					continue;
				}
				// The hierarchy column of a virtual schema is not checked.
				if (entitySchema.IsVirtual && entitySchema.HierarchyColumn == column) {
					continue;
				}
				Guid referenceSchemaUId = column.ReferenceSchemaUId;
				// A lookup column with no reference schema is an error, and the rest of the checks
				// for that column are skipped.
				if (GuidUtilities.IsEmpty(referenceSchemaUId)) {
					Fail(schemaDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.Schema) + "." +
							nameof(ValidateMessage.Schema.ReferenceSchemaNotSet),
						column.Name);
					continue;
				}
				// Resolves the referenced schema by its real UId to learn which package owns it; a
				// reference into the current package always passes.
				ISchemaManagerItem<EntitySchema> referenceSchema = GetItemSchemaByUId(referenceSchemaUId);
				Guid sourcePackageUId = referenceSchema.PackageUId;
				if (currentPackage.UId == sourcePackageUId) {
					continue;
				}
				// toPackages is the set above the current package; a reference outside it fails
				// only when dependencies are required, and one inside it fails when the current
				// package cannot reach that package through its own dependencies.
				Package package = toPackages.FirstOrDefault(toPackage => toPackage.UId == sourcePackageUId);
				bool hasPackageDependency = package != null;

				if (!hasPackageDependency && shouldHavePackageDependencies) {
					Fail(schemaDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.Schema) + "." +
							nameof(ValidateMessage.Schema.ColumnLookupDependency),
						column.Name, referenceSchema.Name, referenceSchema.PackageName);
				} else if (hasPackageDependency && !GetIsPackageAccessible(currentPackage, package)) {
					Fail(schemaDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.Schema) + "." +
							nameof(ValidateMessage.Schema.ColumnLookupDependency),
						column.Name, referenceSchema.Name, package.Name);
				}
			}
		}

		/// <summary>
		/// Checks both the parent schema link and the lookup columns; lookup references outside
		/// abovePackages are not reported here because dependencies are not required.
		/// </summary>
		private void CheckNoSchemaDependenciesBroken(Package currentPackage, IReadOnlyCollection<Package> abovePackages,
			SchemaDescriptor schemaDescriptor) {
			CheckNoParentSchemaPackageDependencyDropped(schemaDescriptor, currentPackage, abovePackages);
			CheckNoLookupColumnsBroken(currentPackage, abovePackages, schemaDescriptor, false);
		}

		/// <summary>
		/// Only entity schemas have lookup columns; the entity schema is built from metadata as
		/// seen from the current package.
		/// </summary>
		private void CheckNoLookupColumnsBroken(Package currentPackage, IReadOnlyCollection<Package> abovePackages,
			SchemaDescriptor schemaDescriptor, bool shouldHavePackageDependencies) {
			if (schemaDescriptor.ManagerName != nameof(EntitySchemaManager)) {
				return;
			}
			EntitySchema entitySchema = GetEntitySchemaByUId(currentPackage.UId, schemaDescriptor.UId);
			CheckEntityLookupColumns(currentPackage, abovePackages, schemaDescriptor, shouldHavePackageDependencies,
				entitySchema);
		}

		private void CheckNoParentSchemaPackageDependencyDropped(SchemaDescriptor schemaDescriptor,
				Package currentPackage, IReadOnlyCollection<Package> abovePackages) {
			SchemaDescriptor parentSchemaDescriptor = schemaDescriptor.Parent;
			if (parentSchemaDescriptor == null) {
				return;
			}
			Package parentSchemaPackage = parentSchemaDescriptor.Package;
			// Only parents whose package is in the hierarchy above the dependency being removed
			// matter; such a parent must still be reachable from the current package.
			if (abovePackages.Contains(parentSchemaPackage) && !GetIsPackageAccessible(currentPackage, parentSchemaPackage)) {
				Fail(schemaDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Schema) + "." +
						nameof(ValidateMessage.Schema.SchemaParentDependency),
					schemaDescriptor.Name, parentSchemaDescriptor.Name, parentSchemaPackage.Name);
			}
		}

		/// <summary>
		/// Deleted scripts are skipped; the hierarchy reachability check runs before the per-script
		/// checks.
		/// </summary>
		private void CheckPackageSqlScripts(Package package, PackageStorage packageStorage,
				IPackageContentProvider[] contentProviders, PackageValidationOptions options) {
			OnItemTypeValidationStart(PackageStorageObjectType.SqlScript);
			foreach (SqlScriptDescriptor sqlScript in package.SqlScripts) {
				if (sqlScript.IsDeleted) {
					continue;
				}
				if (options.ValidateElementsHierarchy) {
					CheckSqlScriptDependenciesAreAccessible(sqlScript);
				}
				CheckSqlScript(sqlScript, packageStorage, contentProviders, options);
			}
			OnItemTypeValidationFinish(PackageStorageObjectType.SqlScript);
		}

		/// <summary>
		/// Every script that this script depends on must belong to a package that this script's
		/// package can reach.
		/// </summary>
		private void CheckSqlScriptDependenciesAreAccessible(SqlScriptDescriptor sqlScript) {
			foreach (SqlScriptDescriptor dependenceSqlScript in sqlScript.DependsOnScripts) {
				if (!GetIsPackageAccessible(sqlScript.Package, dependenceSqlScript.Package)) {
					Fail(sqlScript, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SqlScript) + "." +
							nameof(ValidateMessage.SqlScript.DependenciesNotAvailable),
						dependenceSqlScript.Name, dependenceSqlScript.Package.Name,
						sqlScript.Name, sqlScript.Package.Name);
				}
			}
		}

		private void CheckSqlScript(SqlScriptDescriptor descriptor, PackageStorage packageStorage,
				IPackageContentProvider[] contentProviders, PackageValidationOptions options) {
			OnItemValidationStart(descriptor);
			// The text, syntax, per-engine and dependency checks are skipped in hierarchy-only
			// runs; the duplicate name check always runs.
			if (!options.ValidateHierarchyOnly) {
				string sqlScriptText = GetSqlScriptText(descriptor, contentProviders);
				// Syntax and per-engine checks run only if the script text is not empty.
				if (ValidateSqlScriptNotEmpty(descriptor, sqlScriptText)) {
					CheckSqlScriptSyntax(descriptor, sqlScriptText);
					CheckSqlScriptExistForAllDb(descriptor, packageStorage);
				}
				CheckSqlScriptDependencies(descriptor, packageStorage);
			}
			CheckSqlScriptDuplicatesByNameInPackage(descriptor);
			OnItemValidationFinish(descriptor);
		}

		/// <summary>
		/// Finds another script in the same package whose name matches ignoring case but with a
		/// different UId, and records the (name, package name) hash so later members of the same
		/// group are not reported again.
		/// </summary>
		private void CheckSqlScriptDuplicatesByNameInPackage(SqlScriptDescriptor checkedSqlScript) {
			int hashCode = new Tuple<string, string>(checkedSqlScript.Name,
				checkedSqlScript.Package.Name).GetHashCode();
			if (DuplicateSQLScriptInPackageHashCodes.Contains(hashCode)) {
				return;
			}
			if (checkedSqlScript.Package.SqlScripts.Any(script => string.Equals(script.Name, checkedSqlScript.Name,
					StringComparison.OrdinalIgnoreCase) && script.UId != checkedSqlScript.UId)) {
				Fail(checkedSqlScript, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
					nameof(ValidateMessage.SqlScript) + "." +
					nameof(ValidateMessage.SqlScript.DuplicateByNameExistsInPackage));
				DuplicateSQLScriptInPackageHashCodes.Add(hashCode);
			}
		}

		private void CheckSqlScriptExistForAllDb(SqlScriptDescriptor sqlScript, PackageStorage packageStorage) {
			DBEngineType sourceDBEngineType = sqlScript.DBEngineType;
			// Removes the engine name from the script name, ignoring case, to get a base name; for
			// a script named "ImportX" whose engine name is "X", the base name is "Import", and
			// "Import" plus each other engine name is searched for in the storage.
			string baseName = Regex.Replace(sqlScript.Name, sourceDBEngineType.ToString(), string.Empty,
				RegexOptions.IgnoreCase);
			var dbEngineTypes = (DBEngineType[])Enum.GetValues(typeof(DBEngineType));
			foreach (DBEngineType dbEngineType in dbEngineTypes) {
				if (dbEngineType == sourceDBEngineType) {
					continue;
				}
				string fullSqlScriptName = baseName + dbEngineType;
				SqlScriptDescriptor dbSqlScript = SqlScriptUtilities.FindSqlScriptByName(packageStorage.Packages, fullSqlScriptName);
				if (dbSqlScript == null) {
					// A missing variant is only a warning, issued once per missing engine.
					Warn(sqlScript, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SqlScript) + "." +
							nameof(ValidateMessage.SqlScript.HaveNoScriptForAnotherDatabase),
						dbEngineType);
				}
			}
		}

		/// <summary>
		/// Syntax is checked only when the script targets the engine of the current connection; the
		/// executor is opened here and disposed after the check, and its error text is reported as
		/// given, not localized.
		/// </summary>
		private void CheckSqlScriptSyntax(SqlScriptDescriptor descriptor, string sqlScriptText) {
			if (descriptor.DBEngineType == _userConnection.DBEngine.DBEngineType) {
				using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
					if (!dbExecutor.ValidateBatches(sqlScriptText, out string validationErrorMessage)) {
						OnItemValidationCheckFail(descriptor, MessageType.Error, validationErrorMessage);
					}
				}
			}
		}

		/// <summary>
		/// Returns whether the emptiness check passed; because of nested Validate, an empty script
		/// also makes any enclosing Validate fail.
		/// </summary>
		private bool ValidateSqlScriptNotEmpty(SqlScriptDescriptor descriptor, string sqlScriptText) {
			return Validate(() => {
				CheckSqlScriptNotEmpty(descriptor, sqlScriptText);
			});
		}

		private void CheckSqlScriptNotEmpty(SqlScriptDescriptor descriptor, string sqlScriptText) {
			if (string.IsNullOrEmpty(sqlScriptText)) {
				Fail(descriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
					nameof(ValidateMessage.SqlScript) + "." +
					nameof(ValidateMessage.SqlScript.EmptyScript));
			}
		}

		/// <summary>
		/// Every script listed as a dependency must exist by UId somewhere in the storage.
		/// </summary>
		private void CheckSqlScriptDependencies(SqlScriptDescriptor descriptor, PackageStorage packageStorage) {
			foreach (SqlScriptDescriptor dependentSqlScript in descriptor.DependsOnScripts) {
				SqlScriptDescriptor packageStorageSqlScript =
					SqlScriptUtilities.FindSqlScriptByUId(packageStorage.Packages, dependentSqlScript.UId);
				if (packageStorageSqlScript == null) {
					Fail(descriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SqlScript) + "." +
							nameof(ValidateMessage.SqlScript.HaveNoDependentSqlScript),
						dependentSqlScript.Name, dependentSqlScript.UId);
				}
			}
		}

		/// <summary>
		/// Only dependencies from packages above the removed dependency are checked; each must
		/// still be reachable from the current package.
		/// </summary>
		private void CheckNoSqlScriptDependenciesBroken(Package currentPackage,
				IReadOnlyCollection<Package> abovePackages, SqlScriptDescriptor descriptor) {
			foreach (SqlScriptDescriptor dependentSqlScript in descriptor.DependsOnScripts) {
				Package dependentSqlScriptPackage = dependentSqlScript.Package;
				if (abovePackages.Contains(dependentSqlScriptPackage) &&
						!GetIsPackageAccessible(currentPackage, dependentSqlScriptPackage)) {
					Fail(descriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SqlScript) + "." +
							nameof(ValidateMessage.SqlScript.SqlScriptDependency), descriptor.Name,
						dependentSqlScript.Name, dependentSqlScriptPackage.Name);
				}
			}
		}

		/// <summary>
		/// Asks each provider in order and returns the text from the first one that returns a
		/// stream; it returns an empty string when none does, which the emptiness check then
		/// reports.
		/// </summary>
		private string GetSqlScriptText(SqlScriptDescriptor descriptor, IPackageContentProvider[] contentProviders) {
			foreach (IPackageContentProvider contentProvider in contentProviders) {
				using (Stream sqlScriptStream = contentProvider.GetSqlScript(descriptor.Package, descriptor)) {
					if (sqlScriptStream != null) {
						return sqlScriptStream.GetContent();
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Database version of the engine check: it fails when any stored script linked to this one
		/// in either direction has a different engine.
		/// </summary>
		private void CheckInDbSqlScriptDBEngineTypeDependencies(SqlScriptDescriptor descriptor) {
			if (HasInvalidDependencies(descriptor.UId, descriptor.DBEngineType)) {
				Fail(descriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SqlScript) + "." +
						nameof(ValidateMessage.SqlScript.SqlScriptInvalidDBEngineTypeDependencies));
			}
		}

		/// <summary>
		/// Database version of the install type check; it reports the formatted install type
		/// message directly, not through a resource name.
		/// </summary>
		private void CheckInDbSqlScriptInstallTypeDependencies(SqlScriptDescriptor descriptor) {
			if (HasInvalidDependencies(descriptor.UId, descriptor.InstallType)) {
				OnItemValidationCheckFail(descriptor, MessageType.Error, GetInstallTypeValidateMessage());
			}
		}

		/// <summary>
		/// Combines the scripts that depend on this one with the scripts it depends on, so both
		/// directions are checked against its engine and install type.
		/// </summary>
		private void CheckSqlScriptDependencies(SqlScriptDescriptor descriptor, IEnumerable<Package> packages) {
			IEnumerable<SqlScriptDescriptor> allDependencies =
				SqlScriptUtilities.GetScriptsThatDependByUId(packages, descriptor.UId)
				.Concat(descriptor.DependsOnScripts);
			CheckSqlScriptDBEngineTypeDependencies(descriptor, allDependencies);
			CheckSqlScriptInstallTypeDependencies(descriptor, allDependencies);
		}

		private void CheckSqlScriptDBEngineTypeDependencies(SqlScriptDescriptor descriptor,
				IEnumerable<SqlScriptDescriptor> allDependencies) {
			if (HasInvalidDependenciesByDBEngine(descriptor.DBEngineType, allDependencies)) {
				Fail(descriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SqlScript) + "." +
						nameof(ValidateMessage.SqlScript.SqlScriptInvalidDBEngineTypeDependencies));
			}
		}

		/// <summary>
		/// Any linked script with a different engine makes the set invalid.
		/// </summary>
		private bool HasInvalidDependenciesByDBEngine(DBEngineType dbEngineType,
				IEnumerable<SqlScriptDescriptor> allDependencies) {
			return allDependencies.Any(d => d.DBEngineType != dbEngineType);
		}

		private void CheckSqlScriptInstallTypeDependencies(SqlScriptDescriptor descriptor,
				IEnumerable<SqlScriptDescriptor> allDependencies) {
			if (HasInvalidDependenciesByInstallType(descriptor.InstallType, allDependencies)) {
				OnItemValidationCheckFail(descriptor, MessageType.Error, GetInstallTypeValidateMessage());
			}
		}

		/// <summary>
		/// Only a script with the Default install type is restricted: every linked script must then
		/// also be Default. Scripts of any other install type always pass here.
		/// </summary>
		private bool HasInvalidDependenciesByInstallType(SysPackageSqlScriptInstallType installType,
				IEnumerable<SqlScriptDescriptor> allDependencies) {
			if (installType == SysPackageSqlScriptInstallType.Default) {
				return allDependencies.Any(d => d.InstallType != SysPackageSqlScriptInstallType.Default);
			}
			return false;
		}

		/// <summary>
		/// Orders every script of the given packages for install; a loop anywhere is reported on
		/// the current script, whether or not the loop involves it.
		/// </summary>
		private void CheckSqlScriptDependenciesLoops(SqlScriptDescriptor currentSqlScript,
			IEnumerable<Package> packages) {
			IList<SqlScriptDescriptor> sqlScripts = SqlScriptUtilities.GetAllSqlScripts(packages);
			try {
				SqlScriptUtilities.OrderForInstall(sqlScripts);
			} catch (SqlScriptLoopsException e) {
				OnItemValidationCheckFail(currentSqlScript, MessageType.Error, e.Message);
			}
		}

		/// <summary>
		/// The two checks are independent: an invalid name is reported even when the name is also
		/// taken in the database, and the reverse.
		/// </summary>
		private void CheckSqlScriptName(SqlScriptDescriptor descriptor) {
			if (!StringUtilities.IsValidSqlScriptName(descriptor.Name)) {
				Fail(descriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SqlScript) + "." +
						nameof(ValidateMessage.SqlScript.InvalidSqlScriptName));
			}
			if (GetIsSqlScriptNameAlreadyExist(descriptor)) {
				Fail(descriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SqlScript) + "." +
						nameof(ValidateMessage.SqlScript.SqlScriptNameAlreadyExist), descriptor.Name);
			}
		}

		/// <summary>
		/// Only same-package name clashes are checked for each non-deleted source script against
		/// the target packages.
		/// </summary>
		private void CheckPackageSqlScripts(IEnumerable<SqlScriptDescriptor> sourceSqlScripts,
				IEnumerable<Package> packages) {
			OnItemTypeValidationStart(PackageStorageObjectType.SqlScript);
			foreach (SqlScriptDescriptor sourceSqlScript in sourceSqlScripts) {
				if (sourceSqlScript.IsDeleted) {
					continue;
				}
				OnItemValidationStart(sourceSqlScript);
				CheckNoDuplicateSqlScriptNamesInPackage(sourceSqlScript, packages);
				OnItemValidationFinish(sourceSqlScript);
			}
			OnItemTypeValidationFinish(PackageStorageObjectType.SqlScript);
		}

		/// <summary>
		/// A source script whose package is absent from the target is skipped; a clash is reported
		/// on the existing target script.
		/// </summary>
		private void CheckNoDuplicateSqlScriptNamesInPackage(SqlScriptDescriptor sqlScript,
				IEnumerable<Package> packages) {
			Guid packageUId = sqlScript.Package.UId;
			Package package = FindPackageByUId(packages, packageUId);
			if (package == null) {
				return;
			}
			var duplicate = package.FindSqlScriptByName(sqlScript.Name);
			if (duplicate != null && duplicate.UId != sqlScript.UId) {
				Fail(duplicate, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SqlScript) + "." +
						nameof(ValidateMessage.SqlScript.SqlScriptNameAlreadyExist), sqlScript.Name);
			}
		}

		private void CheckPackageData(Package package, PackageStorage packageStorage,
				IPackageContentProvider[] contentProviders,  PackageValidationOptions options) {
			OnItemTypeValidationStart(PackageStorageObjectType.SchemaData);
			foreach (PackageSchemaDataDescriptor schemaData in package.PackageData) {
				if (schemaData.IsDeleted) {
					continue;
				}
				OnItemValidationStart(schemaData);
				// Maps the package UId to its database id so the entity schema is built as seen
				// from this package; an unmapped package throws here.
				var packageId = PackageUIdToIdMap[package.UId];
				var entitySchema = _userConnection.EntitySchemaManager.FindInstanceFromMetaData(
					schemaData.Schema.UId, packageId);
				// A missing entity schema ends the checks for this item, since the column checks
				// below use its Columns; the finish event is still raised before moving on.
				bool canContinue = Validate(() => {
					CheckSchemaExists(schemaData, entitySchema);
				});
				if (!canContinue) {
					OnItemValidationFinish(schemaData);
					continue;
				}
				if (options.ValidateElementsHierarchy) {
					CheckDataBoundSchemaIsAccessible(schemaData);
				}
				CheckSchemaDataColumnsExistInSchema(schemaData, entitySchema);
				if (!options.ValidateHierarchyOnly) {
					// Content from every provider is checked, not only the first; a provider that
					// returns no stream or an empty stream is skipped by CheckSchemaData.
					foreach (IPackageContentProvider contentProvider in contentProviders) {
						using (Stream data = contentProvider.GetPackageSchemaData(package, schemaData)) {
							CheckSchemaData(schemaData, data, entitySchema, packageStorage, contentProviders);
						}
					}
				}
				CheckSchemaDataDuplicatesByNameInPackage(schemaData);
				OnItemValidationFinish(schemaData);
			}
			OnItemTypeValidationFinish(PackageStorageObjectType.SchemaData);
		}

		/// <summary>
		/// The package holding the data must reach the package of the entity schema it is bound to.
		/// </summary>
		private void CheckDataBoundSchemaIsAccessible(PackageSchemaDataDescriptor schemaData) {
			if (!GetIsPackageAccessible(schemaData.Package, schemaData.Schema.Package)) {
				Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.BoundEntityNotAccessible),
					schemaData.Schema.Name, schemaData.Schema.Package.Name, schemaData.Name, schemaData.Package.Name);
			}
		}

		/// <summary>
		/// Checks only name clashes of non-deleted source data within the matching target package;
		/// the item events are raised inside CheckSchemaDataName.
		/// </summary>
		private void CheckPackageData(IEnumerable<PackageSchemaDataDescriptor> packageData,
				IEnumerable<Package> packages) {
			OnItemTypeValidationStart(PackageStorageObjectType.SchemaData);
			foreach (PackageSchemaDataDescriptor sourceSchemaData in packageData) {
				if (sourceSchemaData.IsDeleted) {
					continue;
				}
				CheckSchemaDataName(sourceSchemaData, packages);
			}
			OnItemTypeValidationFinish(PackageStorageObjectType.SchemaData);
		}

		/// <summary>
		/// Same scheme as the SQL script duplicate check: the hash of the (name, package name) pair
		/// stops repeat reports for the same group.
		/// </summary>
		private void CheckSchemaDataDuplicatesByNameInPackage(PackageSchemaDataDescriptor checkedSchemaData) {
			int hashCode = new Tuple<string, string>(checkedSchemaData.Name,
				checkedSchemaData.Package.Name).GetHashCode();
			if (DuplicateSchemaDataInPackageHashCodes.Contains(hashCode)) {
				return;
			}
			if (checkedSchemaData.Package.PackageData.Any(schemaData => string.Equals(schemaData.Name, checkedSchemaData.Name,
					StringComparison.OrdinalIgnoreCase) && schemaData.UId != checkedSchemaData.UId)) {
				Fail(checkedSchemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
					nameof(ValidateMessage.SchemaData) + "." +
					nameof(ValidateMessage.SchemaData.DuplicateByNameExistsInPackage));
				DuplicateSchemaDataInPackageHashCodes.Add(hashCode);
			}
		}

		private void CheckSchemaData(PackageSchemaDataDescriptor schemaData, Stream data, EntitySchema entitySchema,
				PackageStorage packageStorage, IPackageContentProvider[] contentProviders) {
			// Missing or empty content has nothing to check.
			if (data == null || data.Length == 0) {
				return;
			}
			ICollection<Entity> loadingEntities = SchemaDataUtilities.Deserialize(data, entitySchema);
			// The validated lookup set is cleared before deserializing; for each lookup column,
			// the values are checked against all data for the referenced schema found in the
			// storage.
			_validatedLookupValues.Clear();
			foreach (PackageSchemaDataColumnDescriptor column in schemaData.Columns) {
				var entitySchemaColumn = entitySchema.Columns.FindByUId(column.ColumnUId);
				if (entitySchemaColumn == null || !entitySchemaColumn.IsLookupType) {
					continue;
				}
				var referenceSchemaAllData =  FindSchemaDataEntities(entitySchemaColumn.ReferenceSchema, packageStorage,
					contentProviders);
				CheckSchemaDataColumnValue(schemaData, loadingEntities, entitySchemaColumn, referenceSchemaAllData);
			}
		}

		/// <summary>
		/// Reports the UId of the bound schema when no entity schema was built for it.
		/// </summary>
		private void CheckSchemaExists(PackageSchemaDataDescriptor schemaData, EntitySchema entitySchema) {
			if (entitySchema == null) {
				Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.SchemaDoesNotExist), schemaData.Schema.UId);
			}
		}

		/// <summary>
		/// Every column listed in the data descriptor must exist by UId in the entity schema.
		/// </summary>
		private void CheckSchemaDataColumnsExistInSchema(PackageSchemaDataDescriptor schemaData,
			EntitySchema entitySchema) {
			foreach (PackageSchemaDataColumnDescriptor schemaDataColumn in schemaData.Columns) {
				if (entitySchema.Columns.FindByUId(schemaDataColumn.ColumnUId) == null) {
					Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SchemaData) + "." +
							nameof(ValidateMessage.SchemaData.ColumnDoesNotExist),
						schemaDataColumn.ColumnUId, entitySchema.Name);
				}
			}
		}

		/// <summary>
		/// Parses one serialized data text and returns true when any row has the given column UId
		/// and a value equal to the record id text, ignoring case.
		/// </summary>
		private bool CheckSchemaDataColumnValue(string data, Guid columnUId, Guid recordId) {
			return PackageSchemaDataUtilities.Deserialize(data).PackageData.
				Any(content => content.Values.Any(row => row.SchemaColumnUId == columnUId &&
					StringUtilities.EqualsIgnoreCase(row.Value, recordId.ToString())));
		}

		/// <summary>
		/// For each loaded lookup value, the referenced record must exist in the existing data or
		/// among the new entities' primary keys, unless the reference schema is a database view.
		/// </summary>
		private void CheckSchemaDataColumnValue(Descriptor schemaData, ICollection<Entity> newData,
			EntitySchemaColumn column, IEnumerable<string> existingData) {
			foreach (Entity entity in newData) {
				if (!entity.IsColumnValueLoaded(column)) {
					continue;
				}
				Guid recordId = entity.GetTypedColumnValue<Guid>(column.ColumnValueName);
				// Empty ids and ids already handled for this column are skipped.
				if (GuidUtilities.IsEmpty(recordId) || _validatedLookupValues.Contains(recordId)) {
					continue;
				}
				EntitySchema referenceSchema = column.ReferenceSchema;
				bool schemaDataExists = existingData.Any(data => CheckSchemaDataColumnValue(data,
					referenceSchema.PrimaryColumn.UId, recordId));
				// True when no new entity has recordId as its primary key.
				bool hasValueInNewData = newData.All(
					newEntity => newEntity.PrimaryColumnValue != recordId);
				// Fails only when the reference is not a view, no existing data contains the
				// record, and no new entity carries it; the full context is logged as a warning
				// before the failure is raised.
				if (!referenceSchema.IsDBView && !schemaDataExists && hasValueInNewData) {
					StringBuilder log = new StringBuilder();
					string message = nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.ReferenceSchemaDataValueNotLoaded);
					log.Append(message + " ");
					log.Append(referenceSchema.Name + " ");
					log.Append(column.Name + " ");
					log.Append($"{recordId} ");
					log.Append($"{nameof(existingData)} [{existingData.Count()}] ");
					log.Append($"{nameof(newData)} [{newData.Count()}]");
					PackagesLog.Logger.Warn(log);
					Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SchemaData) + "." +
							nameof(ValidateMessage.SchemaData.ReferenceSchemaDataValueNotLoaded),
						referenceSchema.Name, column.Name, recordId);
				}
				// Records the id whether or not it failed, so each distinct id is checked and
				// reported once per column.
				_validatedLookupValues.Add(recordId);
			}
			// Clearing here gives the next column a fresh set.
			_validatedLookupValues.Clear();
		}

		/// <summary>
		/// Reads the schema data texts stored for the schema in the current workspace across all
		/// packages, skipping empty content, and caches the list by schema UId.
		/// </summary>
		private Collection<string> FindReferenceSchemaData(Guid schemaUId) {
			if (_schemaDataCache.ContainsKey(schemaUId)) {
				return _schemaDataCache[schemaUId];
			}
			Collection<string> result = new Collection<string>();
			new Select(_userConnection)
				.Column("SchemaData", "Data").As("ReferenceSchemaData")
				.From("SysPackageSchemaData").As("SchemaData")
					.InnerJoin("SysPackage").As("Package").On("Package", "Id")
						.IsEqual("SchemaData", "SysPackageId")
					.InnerJoin("SysSchema").As("Schema").On("Schema", "Id")
						.IsEqual("SchemaData", "SysSchemaId")
				.Where("Schema", "UId").IsEqual(Column.Parameter(schemaUId))
				.And("Package", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.ExecuteReader(reader => {
					using (Stream content = reader.GetStreamValue("ReferenceSchemaData")) {
						if (content != null && content.Length > 0) {
							result.Add(content.GetContent());
						}
					}
				});
			_schemaDataCache.Add(schemaUId, result);
			return result;
		}

		/// <summary>
		/// Counts other data items with the same name in the same package and workspace, and fails
		/// if there is at least one.
		/// </summary>
		private void CheckInDbSchemaDataName(PackageSchemaDataDescriptor schemaData) {
			Guid packageUId = schemaData.Package.UId;
			int schemaCount = new Select(_userConnection)
				.Column(Func.Count(Column.Asterisk())).As("SchemaCount")
				.From("SysPackageSchemaData").As("SchemaData")
					.InnerJoin("SysPackage").As("Package").On("Package", "Id")
						.IsEqual("SchemaData", "SysPackageId")
				.Where("SchemaData", "Name").IsEqual(Column.Parameter(schemaData.Name))
					.And("Package", "UId").IsEqual(Column.Parameter(packageUId))
					.And("SchemaData", "UId").IsNotEqual(Column.Parameter(schemaData.UId))
					.And("Package", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.ExecuteScalar<int>();
			if (schemaCount > 0) {
				Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.SchemaDataNameAlreadyExist), schemaData.Name);
			}
		}

		/// <summary>
		/// Data must mark at least one column as a key.
		/// </summary>
		private void CheckSchemaDataHasKeyColumn(PackageSchemaDataDescriptor schemaData) {
			if (!schemaData.Columns.Any(column => column.IsKey)) {
				Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.KeyNotExist));
			}
		}

		/// <summary>
		/// The primary column may be a key only on its own; marking it as a key together with any
		/// other key column is an error.
		/// </summary>
		private void CheckSchemaDataKeyPrimaryColumnUnique(EntitySchema entitySchema,
				PackageSchemaDataDescriptor schemaData) {
			Guid primaryColumnUId = entitySchema.PrimaryColumn.UId;
			if (schemaData.Columns.Any(column => column.ColumnUId == primaryColumnUId && column.IsKey) &&
					schemaData.Columns.Any(column => column.ColumnUId != primaryColumnUId && column.IsKey)) {
				Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.KeyPrimaryColumnNotUnique));
			}
		}

		/// <summary>
		/// Each lookup column reads fresh reference data from the database, since the cache is
		/// cleared before the loop and after each column.
		/// </summary>
		private void CheckSchemaDataReferences(EntitySchema entitySchema, PackageSchemaDataDescriptor schemaData,
			ICollection<Entity> loadingEntities) {
			_validatedLookupValues.Clear();
			_schemaDataCache.Clear();
			foreach (PackageSchemaDataColumnDescriptor column in schemaData.Columns) {
				EntitySchemaColumn entitySchemaColumn = entitySchema.Columns.FindByUId(column.ColumnUId);
				if (entitySchemaColumn == null || !entitySchemaColumn.IsLookupType) {
					continue;
				}
				Collection<string> referenceSchemaAllData = FindReferenceSchemaData(entitySchemaColumn.ReferenceSchemaUId);
				CheckSchemaDataColumnValue(schemaData, loadingEntities, entitySchemaColumn, referenceSchemaAllData);
				_schemaDataCache.Clear();
			}
		}

		private void CheckInDbSchemaDataDuplicate(PackageSchemaDataDescriptor schemaData,
			ICollection<Entity> loadingEntities) {
			// With no entities there is nothing to compare; this also skips the empty identifier
			// check.
			if (loadingEntities.Count == 0) {
				return;
			}
			// An empty data UId is rejected before the query, because the query excludes the item
			// by that UId.
			if (GuidUtilities.IsEmpty(schemaData.UId)) {
				Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
					nameof(ValidateMessage.SchemaData) + "." +
					nameof(ValidateMessage.SchemaData.EmptyItemIdentifier));
				return;
			}
			Guid packageUId = schemaData.Package.UId;
			Guid schemaUId = schemaData.Schema.UId;
			new Select(_userConnection)
				.Column("SchemaData", "Data").As("Data")
				.Column("SchemaData", "Name").As("SchemaDataName")
				.Column("Schema", "Name").As("SchemaName")
				.Column("Schema", "Caption").As("SchemaCaption")
				.Column("Package", "UId").As("PackageUId")
				.Column("Package", "Name").As("PackageName")
				.From("SysPackageSchemaData").As("SchemaData")
					.InnerJoin("SysPackage").As("Package").On("Package", "Id")
						.IsEqual("SchemaData", "SysPackageId")
					.InnerJoin("SysSchema").As("Schema").On("Schema", "Id")
						.IsEqual("SchemaData", "SysSchemaId")
				.Where("SchemaData", "UId").IsNotEqual(Column.Parameter(schemaData.UId))
				.And("Schema", "UId").IsEqual(Column.Parameter(schemaUId))
				.And("Package", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.ExecuteReader(reader => {
					using (Stream content = reader.GetStreamValue("Data")) {
						if (content == null) {
							return;
						}
						string data = content.GetContent();
						foreach (Entity entity in loadingEntities) {
							Guid recordId = entity.PrimaryColumnValue;
							string recordIdSerialized = SchemaDataUtilities.GetSerializedPrimaryColumnValueString(
								entity.Schema.PrimaryColumn.UId, recordId);
							// Matching is a substring search for the serialized primary key inside
							// the other item's raw text, done for every loading entity against
							// every other stored item of the same schema.
							if (data.Contains(recordIdSerialized)) {
								string packageName = reader.GetColumnValue<string>("PackageName");
								string schemaDataName = reader.GetColumnValue<string>("SchemaDataName");
								string schemaCaption = reader.GetColumnValue<string>("SchemaCaption");
								if (string.IsNullOrWhiteSpace(schemaCaption)) {
									schemaCaption = reader.GetColumnValue<string>("SchemaName");
								}
								// A record that is already loaded by another item in the same
								// package is an error, while one loaded by another package is only
								// a warning.
								if (reader.GetColumnValue<Guid>("PackageUId") == packageUId) {
									Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
											nameof(ValidateMessage.SchemaData) + "." +
											nameof(ValidateMessage.SchemaData.RecordAlreadyLoaded),
										schemaDataName, packageName, recordId, schemaCaption);
								} else {
									Warn(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
											nameof(ValidateMessage.SchemaData) + "." +
											nameof(ValidateMessage.SchemaData.RecordAlreadyLoaded),
										schemaDataName, packageName, recordId, schemaCaption);
								}
							}
						}
					}
				});
		}

		/// <summary>
		/// Builds the entity schema without a package context, unlike the per-package lookup in
		/// CheckPackageData.
		/// </summary>
		private EntitySchema GetEntitySchema(PackageSchemaDataDescriptor schemaData) {
			Guid schemaUId = schemaData.Schema.UId;
			EntitySchema schema = _userConnection.EntitySchemaManager.FindInstanceFromMetaData(schemaUId);
			return schema;
		}

		/// <summary>
		/// Returns the entity schema columns for the descriptor columns marked as keys, in
		/// descriptor order.
		/// </summary>
		private IEnumerable<EntitySchemaColumn> GetKeySchemaColumns(PackageSchemaDataDescriptor schemaData,
			EntitySchema schema) {
			Collection<EntitySchemaColumn> keySchemaColumns = new Collection<EntitySchemaColumn>();
			foreach (PackageSchemaDataColumnDescriptor column in schemaData.Columns) {
				if (column.IsKey) {
					keySchemaColumns.Add(schema.Columns.GetByUId(column.ColumnUId));
				}
			}
			return keySchemaColumns;
		}

		private void CheckSchemaDataUniqueByKey(EntitySchema schema, PackageSchemaDataDescriptor schemaData,
				ICollection<Entity> loadingEntities) {
			IEnumerable<EntitySchemaColumn> keySchemaColumns = GetKeySchemaColumns(schemaData, schema);
			// When the primary column is a key, uniqueness is not checked here.
			if (keySchemaColumns.Contains(schema.PrimaryColumn)) {
				return;
			}
			const string separator = ",";
			var uniqueSchemaDataValueHash = new HashSet<int>();
			StringBuilder buffer = new StringBuilder();
			foreach (Entity entity in loadingEntities) {
				buffer.Clear();
				foreach (EntitySchemaColumn keySchemaColumn in keySchemaColumns) {
					buffer.AppendIfNotEmpty(separator);
					buffer.Append(entity.GetColumnValue(keySchemaColumn));
				}
				string schemaDataValue = buffer.ToString();
				// Key values are joined into one string per entity, and uniqueness is judged by
				// that string's hash code; each entity whose hash was already seen raises its own
				// failure with the combined value.
				if (!uniqueSchemaDataValueHash.Add(schemaDataValue.GetHashCode())) {
					string keySchemaColumnNames = StringUtilities.Concat(keySchemaColumns.Select(column => column.Name));
					Fail(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.DataDuplicateByKeyFound),
						keySchemaColumnNames, schemaDataValue);
				}
			}
		}

		/// <summary>
		/// Gathers the non-empty content of every non-deleted data item bound to the schema in
		/// non-deleted packages, from every provider, so one item can add several texts.
		/// </summary>
		private ICollection<string> FindSchemaDataEntities(EntitySchema schema, PackageStorage packageStorage,
			IPackageContentProvider[] contentProviders) {
			Collection<string> schemaDataEntities = new Collection<string>();
			foreach (Package package in packageStorage.Packages) {
				if (package.IsDeleted) {
					continue;
				}
				foreach (PackageSchemaDataDescriptor packageSchemaData in package.PackageData) {
					if (packageSchemaData.IsDeleted || packageSchemaData.Schema.UId != schema.UId) {
						continue;
					}
					foreach (IPackageContentProvider contentProvider in contentProviders) {
						using (Stream packageSchemaDataContent = contentProvider.GetPackageSchemaData(
								packageSchemaData.Package, packageSchemaData)) {
							if (packageSchemaDataContent != null && packageSchemaDataContent.Length > 0) {
								schemaDataEntities.Add(packageSchemaDataContent.GetContent());
							}
						}
					}
				}
			}
			return schemaDataEntities;
		}

		/// <summary>
		/// The entity schema that owns the data must stay reachable from the current package when
		/// its package is above the removed dependency.
		/// </summary>
		private void CheckNoDataSchemaDependencyBroken(Package currentPackage, IReadOnlyCollection<Package> abovePackages,
				PackageSchemaDataDescriptor dataDescriptor) {
			SchemaDescriptor owner = dataDescriptor.Schema;
			Package ownerPackage = owner.Package;
			if (abovePackages.Contains(ownerPackage) && !GetIsPackageAccessible(currentPackage, ownerPackage)) {
				Fail(dataDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.SchemaParentDependency),
					dataDescriptor.Name, owner.Name, ownerPackage.Name);
			}
		}

		/// <summary>
		/// Builds the entity schema as seen from the current package; if it cannot be built,
		/// nothing is checked.
		/// </summary>
		private void CheckNoLookupColumnsReferencesBroken(Package currentPackage,
				IReadOnlyCollection<Package> abovePackages, PackageSchemaDataDescriptor dataDescriptor) {
			SchemaDescriptor owner = dataDescriptor.Schema;
			var entitySchema = GetEntitySchemaByUId(currentPackage.UId, owner.UId);
			if (entitySchema == null) {
				return;
			}
			Guid[] dataDescriptorColumnUIds = dataDescriptor.Columns.Select(column => column.ColumnUId).ToArray();
			foreach (EntitySchemaColumn column in entitySchema.Columns) {
				// Only lookup columns that the data actually carries, and that are declared in
				// this schema, are checked.
				if (!dataDescriptorColumnUIds.Contains(column.UId) || !column.IsLookupType || column.IsInherited) {
					continue;
				}
				ISchemaManagerItem<EntitySchema> referenceSchema = GetItemSchemaByUId(
					column.ReferenceSchemaUId);
				// Only references into packages above the removed dependency are checked; each
				// must still be reachable from the current package.
				Package package = abovePackages.FirstOrDefault(abovePackage => abovePackage.UId == referenceSchema.PackageUId);
				if (package != null && !GetIsPackageAccessible(currentPackage, package)) {
					Fail(dataDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SchemaData) + "." +
							nameof(ValidateMessage.SchemaData.SchemaColumnLookupDependency),
						dataDescriptor.Name, column.Name, referenceSchema.Name, package.Name);
				}
			}
		}

		private void CheckSchemaDataName(PackageSchemaDataDescriptor schemaData, IEnumerable<Package> packages) {
			OnItemValidationStart(schemaData);
			Package package = FindPackageByUId(packages, schemaData.Package.UId);
			// When the package is absent from packages, it returns after the start event without
			// raising the finish event.
			if (package == null) {
				return;
			}
			var duplicate = package.FindElementByName(schemaData.Name,
				PackageStorageObjectType.SchemaData);
			if (duplicate != null && duplicate.UId != schemaData.UId) {
				Fail(duplicate, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.SchemaData) + "." +
						nameof(ValidateMessage.SchemaData.SchemaDataNameAlreadyExist), duplicate.Name);
			}
			OnItemValidationFinish(schemaData);
		}

		/// <summary>
		/// Each key column named Id, in any letter case, gives a warning, not an error.
		/// </summary>
		private void CheckIdColumnIsSchemaDataKey(PackageSchemaDataDescriptor schemaData) {
			foreach (PackageSchemaDataColumnDescriptor column in schemaData.Columns) {
				if (column.IsKey && StringUtilities.EqualsIgnoreCase(column.ColumnName, "Id")) {
					Warn(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SchemaData) + "." +
							nameof(ValidateMessage.SchemaData.IdColumnIsSchemaDataKey));
				}
			}
		}

		/// <summary>
		/// Each column with force update set gives its own warning.
		/// </summary>
		private void CheckSchemaDataIsColumnForceUpdateDisabled(PackageSchemaDataDescriptor schemaData) {
			foreach (PackageSchemaDataColumnDescriptor column in schemaData.Columns) {
				if (column.IsForceUpdate) {
					Warn(schemaData, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
							nameof(ValidateMessage.SchemaData) + "." +
							nameof(ValidateMessage.SchemaData.SchemaDataColumnForceUpdateSet), column.ColumnName);
				}
			}
		}

		/// <summary>
		/// Walks every non-deleted data item in non-deleted packages and raises only warnings.
		/// </summary>
		private void CheckSchemaDataColumnParameters(IEnumerable<Package> packages) {
			OnItemTypeValidationStart(PackageStorageObjectType.SchemaData);
			foreach (Package package in packages) {
				if (package.IsDeleted) {
					continue;
				}
				foreach (PackageSchemaDataDescriptor schemaData in package.PackageData) {
					if (schemaData.IsDeleted) {
						continue;
					}
					OnItemValidationStart(schemaData);
					CheckIdColumnIsSchemaDataKey(schemaData);
					CheckSchemaDataIsColumnForceUpdateDisabled(schemaData);
					OnItemValidationFinish(schemaData);
				}
			}
			OnItemTypeValidationFinish(PackageStorageObjectType.SchemaData);
		}

		private Package FindPackageByUId(IEnumerable<Package> packages, Guid uid) {
			return packages.FirstOrDefault(package => package.UId == uid);
		}

		private EntitySchema GetEntitySchemaByUId(Guid packageUId, Guid schemaUId) {
			return _userConnection.EntitySchemaManager.GetInstanceFromMetaData(schemaUId, _userConnection, packageUId);
		}

		/// <summary>
		/// Resolves by real UId; the caller reads PackageUId and PackageName from the result to
		/// find the owning package.
		/// </summary>
		private ISchemaManagerItem<EntitySchema> GetItemSchemaByUId(Guid schemaUId) {
			return _userConnection.EntitySchemaManager.GetItemByRealUId(schemaUId);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Only the Module type is barred from being a new child in a schema hierarchy.
		/// </summary>
		internal static bool SchemaOfTypeCanBePartOfHierarchy(ClientUnitSchemaType schemaType) {
			return schemaType !=
				ClientUnitSchemaType.Module;
		}

		/// <summary>
		/// The union's two parts find, for the script in the current workspace, a script it depends
		/// on with a different engine, or a script depending on it with a different engine; any row
		/// yields 1 or 2, so a result above zero means a mismatch exists.
		/// </summary>
		internal virtual bool HasInvalidDependencies(Guid sqlScriptUId, DBEngineType dbEngineType) {
			return new Select(_userConnection).Column(Column.Const(1)).From("SysSqlScriptDependency")
				.InnerJoin("SysPackageSqlScript").As("DependedScript").On("DependedScript", "Id")
					.IsEqual("SysSqlScriptDependency", "DependOnSqlScriptId")
				.InnerJoin("SysPackageSqlScript").As("Script").On("Script", "Id")
					.IsEqual("SysSqlScriptDependency", "SysSqlScriptId")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("Script", "SysPackageId")
					.Where("Script", "UId").IsEqual(Column.Parameter(sqlScriptUId))
						.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
						.And("DependedScript", "DBEngineType").IsNotEqual(Column.Parameter((int)dbEngineType))
				.Union(new Select(_userConnection).Column(Column.Const(2)).From("SysSqlScriptDependency")
					.InnerJoin("SysPackageSqlScript").As("Script").On("Script", "Id")
						.IsEqual("SysSqlScriptDependency", "SysSqlScriptId")
					.InnerJoin("SysPackageSqlScript").As("DependedScript").On("DependedScript", "Id")
						.IsEqual("SysSqlScriptDependency", "DependOnSqlScriptId")
					.InnerJoin("SysPackage").On("SysPackage", "Id")
						.IsEqual("DependedScript", "SysPackageId")
							.Where("DependedScript", "UId").IsEqual(Column.Parameter(sqlScriptUId))
								.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
								.And("Script", "DBEngineType").IsNotEqual(Column.Parameter((int)dbEngineType)))
				.ExecuteScalar<int>() > 0;
		}

		/// <summary>
		/// The first part matches when the script is Default and depends on a Before script; the
		/// second when the script is Before and a Default script depends on it. The install type is
		/// compared as a parameter, so only one part can return rows.
		/// </summary>
		internal virtual bool HasInvalidDependencies(Guid sqlScriptUId, SysPackageSqlScriptInstallType installType) {
			var defaultValue = Column.Parameter((int)SysPackageSqlScriptInstallType.Default);
			var beforeValue = Column.Parameter((int)SysPackageSqlScriptInstallType.Before);
			return new Select(_userConnection).Column(Column.Const(1)).From("SysSqlScriptDependency")
				.InnerJoin("SysPackageSqlScript").As("DependedScript").On("DependedScript", "Id")
					.IsEqual("SysSqlScriptDependency", "DependOnSqlScriptId")
						.And("DependedScript", "InstallType").IsEqual(beforeValue)
				.InnerJoin("SysPackageSqlScript").As("Script").On("Script", "Id")
					.IsEqual("SysSqlScriptDependency", "SysSqlScriptId")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("Script", "SysPackageId")
					.Where("Script", "UId").IsEqual(Column.Parameter(sqlScriptUId))
						.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
						.And(Column.Parameter((int)installType)).IsEqual(defaultValue)
				.Union(new Select(_userConnection).Column(Column.Const(2)).From("SysSqlScriptDependency")
					.InnerJoin("SysPackageSqlScript").As("Script").On("Script", "Id")
						.IsEqual("SysSqlScriptDependency", "SysSqlScriptId")
							.And("Script", "InstallType").IsEqual(defaultValue)
					.InnerJoin("SysPackageSqlScript").As("DependedScript").On("DependedScript", "Id")
						.IsEqual("SysSqlScriptDependency", "DependOnSqlScriptId")
					.InnerJoin("SysPackage").On("SysPackage", "Id")
						.IsEqual("DependedScript", "SysPackageId")
						.Where("DependedScript", "UId").IsEqual(Column.Parameter(sqlScriptUId))
							.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
							.And(Column.Parameter((int)installType)).IsEqual(beforeValue))
				.ExecuteScalar<int>() > 0;
		}

		/// <summary>
		/// True when another script in the same package and workspace has the same name but a
		/// different UId.
		/// </summary>
		internal virtual bool GetIsSqlScriptNameAlreadyExist(SqlScriptDescriptor descriptor) {
			int count = new Select(_userConnection)
				.Column(Func.Count(Column.Asterisk()))
					.From("SysPackageSqlScript")
					.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysPackageSqlScript", "SysPackageId")
				.Where("SysPackageSqlScript", "Name").IsEqual(Column.Parameter(descriptor.Name))
					.And("SysPackage", "UId").IsEqual(Column.Parameter(descriptor.Package.UId))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
					.And("SysPackageSqlScript", "UId").IsNotEqual(Column.Parameter(descriptor.UId))
				.ExecuteScalar<int>();
			return count > 0;
		}

		/// <summary>
		/// Formats the install type message with the localized names of the Default and Before
		/// install types.
		/// </summary>
		internal string GetInstallTypeValidateMessage() {
			return string.Format(new LocalizableString("DorraVex.Core",
					"PackageValidator.ValidateMessage.SqlScript.SqlScriptInvalidInstallTypeDependencies"),
					EnumUtilities.ToLocalizedString(SysPackageSqlScriptInstallType.Default),
					EnumUtilities.ToLocalizedString(SysPackageSqlScriptInstallType.Before));
		}

		/// <summary>
		/// Runs the per-package schema checks with default options and collects all messages.
		/// </summary>
		internal bool ValidateSchemas(Package package, PackageStorage packageStorage,
				Collection<ItemValidationMessage> validationMessages) {
			return ValidateWithCollectingMessages(validationMessages, () => {
				CheckPackageSchemas(package, packageStorage, new PackageValidationOptions());
			});
		}

		/// <summary>
		/// Unlike the other entry points, any message, warnings included, makes this return false,
		/// since the checks here only ever warn.
		/// </summary>
		internal bool ValidateSchemaDataColumnParameters(IEnumerable<Package> packages,
				Collection<ItemValidationMessage> validationMessages) {
			bool validationSuccess = true;
			var handler = new EventHandler<ItemValidationCheckFailEventArgs>((sender, e) => {
				validationSuccess = false;
				validationMessages.Add(e.ValidationMessage);
			});
			ItemValidationCheckFail += handler;
			try {
				CheckSchemaDataColumnParameters(packages);
			} finally {
				ItemValidationCheckFail -= handler;
			}
			return validationSuccess;
		}

		/// <summary>
		/// Validates a script against in-memory packages: engine and install type rules in both
		/// directions, loops among all scripts, then name validity and name clashes in the
		/// database.
		/// </summary>
		internal bool ValidateSqlScriptDescriptor(IEnumerable<Package> packages, SqlScriptDescriptor descriptor,
				Collection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(packages, nameof(packages));
			ValidateUtilities.CheckArgumentNull(descriptor, nameof(descriptor));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			return ValidateWithCollectingMessages(validationMessages, () => {
				CheckSqlScriptDependencies(descriptor, packages);
				CheckSqlScriptDependenciesLoops(descriptor, packages);
				CheckSqlScriptName(descriptor);
			});
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc/>
		public virtual bool GetIsPackageValid(string packageName) {
			// Checks for the file at <PackageCopyPath>/<packageName>/descriptor.json through the
			// file abstraction; the package contents are not read.
			string packageFullName = Path.Combine(Path.Combine(_userConnection.AppConnection.Workspace.PackageCopyPath,
				packageName), "descriptor.json");
			return FileWrapper.Exists(packageFullName);
		}

		/// <inheritdoc/>
		public bool Validate(PackageStorage sourceStorage, PackageValidationOptions options,
				params IPackageContentProvider[] contentProviders) {
			ValidateUtilities.CheckArgumentNull(sourceStorage, nameof(sourceStorage));
			ValidateUtilities.CheckArgumentNull(options, nameof(options));
			// With no providers passed, the source storage's own content provider is used.
			if (contentProviders.Length == 0) {
				contentProviders = new[] { sourceStorage.GetPackageContentProvider() };
			}
			// Unless the optimization setting is on and a list is already given, the options
			// object is overwritten to name every package in the storage, so the caller's options
			// change.
			if (!GlobalAppSettings.FeatureOptimizePackageDependenciesValidation ||
				options.PackagesToValidate.IsNullOrEmpty()) {
				options.PackagesToValidate = sourceStorage.Packages.Select(p => p.Name).ToArray();
			}
			return Validate(() => {
				if (options.ValidateHierarchy) {
					CheckNoCircularDependencies(sourceStorage.Packages);
				}
				// Only non-deleted packages maintained by the current connection's maintainer and
				// named in PackagesToValidate are checked, each in the order data, schemas, then
				// SQL scripts.
				sourceStorage.Packages.Where(sp => !sp.IsDeleted && sp.Maintainer == _userConnection.Maintainer &&
						options.PackagesToValidate.Contains(sp.Name))
					.ForEach(package => {
						OnItemValidationStart(package);
						if (options.ValidateSchemaData) {
							CheckPackageData(package, sourceStorage, contentProviders, options);
						}
						if (options.ValidateSchemas) {
							CheckPackageSchemas(package, sourceStorage, options);
						}
						if (options.ValidateSqlScripts) {
							CheckPackageSqlScripts(package, sourceStorage, contentProviders, options);
						}
						OnItemValidationFinish(package);
					});
			});
		}

		/// <inheritdoc/>
		public bool Validate(PackageStorage sourceStorage, PackageStorage composedTarget,
			PackageValidationOptions options) {
			ValidateUtilities.CheckArgumentNull(sourceStorage, nameof(sourceStorage));
			ValidateUtilities.CheckArgumentNull(composedTarget, nameof(composedTarget));
			ValidateUtilities.CheckArgumentNull(options, nameof(options));
			return Validate(() => {
				if (options.ValidateHierarchy) {
					// Load errors and missing dependency names are reported as hierarchy failures,
					// which fail the run whatever their message.
					CheckPackageStorageHasNoExceptionsInPackages(sourceStorage);
					CheckPackageDependenciesByPackageNames(sourceStorage.Packages, composedTarget.Packages);
				}
				// Each non-deleted source package's items are checked against the composed target
				// packages rather than against the source storage.
				sourceStorage.Packages.Where(sp => !sp.IsDeleted).ForEach(sourcePackage => {
					OnItemValidationStart(sourcePackage);
					if (options.ValidateSchemaData) {
						CheckPackageData(sourcePackage.PackageData, composedTarget.Packages);
					}
					if (options.ValidateSchemas) {
						CheckPackageSchemas(sourcePackage.Schemas, composedTarget.Packages, options);
					}
					if (options.ValidateSqlScripts) {
						CheckPackageSqlScripts(sourcePackage.SqlScripts, composedTarget.Packages);
					}
					OnItemValidationFinish(sourcePackage);
				});
			});
		}

		/// <inheritdoc/>
		public virtual bool ValidateSchemaData(PackageSchemaDataDescriptor schemaData,
				ICollection<Entity> loadingEntities, Collection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(schemaData, nameof(schemaData));
			ValidateUtilities.CheckArgumentNull(loadingEntities, nameof(loadingEntities));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			// The entity schema is resolved before the checks run; the database checks then run in
			// order, and each reports its own failures independently.
			EntitySchema schema = GetEntitySchema(schemaData);
			return ValidateWithCollectingMessages(validationMessages, () => {
				CheckInDbSchemaDataName(schemaData);
				CheckInDbSchemaDataDuplicate(schemaData, loadingEntities);
				CheckSchemaDataReferences(schema, schemaData, loadingEntities);
				CheckSchemaDataHasKeyColumn(schemaData);
				CheckSchemaDataKeyPrimaryColumnUnique(schema, schemaData);
				CheckSchemaDataUniqueByKey(schema, schemaData, loadingEntities);
			});
		}

		/// <inheritdoc/>
		public bool ValidateSqlScript(SqlScriptDescriptor descriptor, string sqlScriptText,
				Collection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(descriptor, nameof(descriptor));
			ValidateUtilities.CheckArgumentNull(sqlScriptText, nameof(sqlScriptText));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			return ValidateWithCollectingMessages(validationMessages, () => {
				if (ValidateSqlScriptNotEmpty(descriptor, sqlScriptText)) {
					CheckSqlScriptSyntax(descriptor, sqlScriptText);
				}
			});
		}

		/// <inheritdoc/>
		public bool ValidateSqlScriptData(SqlScriptDescriptor descriptor,
				Collection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(descriptor, nameof(descriptor));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			return ValidateWithCollectingMessages(validationMessages, () => {
				CheckInDbSqlScriptDBEngineTypeDependencies(descriptor);
				CheckInDbSqlScriptInstallTypeDependencies(descriptor);
				CheckSqlScriptName(descriptor);
			});
		}

		/// <inheritdoc/>
		public bool ValidatePackageSchemaReferences(PackageStorage storage, EntitySchema schema,
				Collection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(storage, nameof(storage));
			ValidateUtilities.CheckArgumentNull(schema, nameof(schema));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			Package currentPackage = storage.FindPackageByUId(schema.PackageUId);
			// A descriptor is built from the schema's UId and name only to carry failure messages.
			var schemaDescriptor = new SchemaDescriptor(schema.UId, schema.Name);
			return ValidateWithCollectingMessages(validationMessages, () => {
				// A schema whose package is missing from the storage gives one error and no
				// further checks.
				if (currentPackage == null) {
					Fail(schemaDescriptor, nameof(PackageValidator) + "." + nameof(ValidateMessage) + "." +
						nameof(ValidateMessage.Schema) + "." +
						nameof(ValidateMessage.Schema.PackageNotFound));
					return;
				}
				IReadOnlyCollection<Package> abovePackages = storage.GetPackageHierarchy(currentPackage.Name);
				CheckEntityLookupColumns(currentPackage, abovePackages, schemaDescriptor, true, schema);
			});
		}

		/// <inheritdoc/>
		public bool GetCanDropPackageDependency(PackageStorage storage, Guid packageUId, Guid dependOnPackageUId,
				Collection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(storage, nameof(storage));
			ValidateUtilities.CheckArgumentNull(packageUId, nameof(packageUId));
			ValidateUtilities.CheckArgumentNull(dependOnPackageUId, nameof(dependOnPackageUId));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			// Reloads the whole storage with dependencies, schemas, data, SQL scripts and
			// resources, so earlier in-memory changes to this storage are replaced by the loaded
			// state.
			storage.LoadOptions = new PackageLoadOptions {
				LoadPackagesDependencies = true,
				LoadSchemas = true,
				LoadPackageData = true,
				LoadSqlScripts = true,
				LoadReferenceAssemblies = false,
				LoadResources = true
			};
			storage.Load();
			Package currentPackage = storage.GetPackageByUId(packageUId);
			Package dependOnPackage = storage.GetPackageByUId(dependOnPackageUId);
			// Both sets are taken before the edge is removed: the packages above the dependency
			// being dropped, and every package that reaches the current package.
			IReadOnlyCollection<Package> abovePackages = storage.GetPackageHierarchy(dependOnPackage.Name);
			Collection<Package> downPackages = GetDownPackages(currentPackage, storage);
			// The dependency is removed from the in-memory model and not restored, so the
			// reachability checks below see the graph without it.
			currentPackage.RemoveDependency(dependOnPackage);
			return ValidateWithCollectingMessages(validationMessages, () => {
				foreach (Package package in downPackages) {
					package.Schemas.ForEach(schema => {
						CheckNoSchemaDependenciesBroken(package, abovePackages, schema);
					});
					package.PackageData.ForEach(data => {
						CheckNoDataSchemaDependencyBroken(package, abovePackages, data);
						// Uses the package that owns the data.
						CheckNoLookupColumnsReferencesBroken(package, abovePackages, data);
					});
					package.SqlScripts.ForEach(sql => {
						CheckNoSqlScriptDependenciesBroken(package, abovePackages, sql);
					});
				}
			});
		}

		/// <inheritdoc/>
		public bool GetCanAddPackageDependency(PackageStorage storage, Guid packageUId, Guid dependOnPackageUId,
				Collection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(storage, nameof(storage));
			ValidateUtilities.CheckArgumentNull(packageUId, nameof(packageUId));
			ValidateUtilities.CheckArgumentNull(dependOnPackageUId, nameof(dependOnPackageUId));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			// Both packages are taken from the storage as loaded; unlike the drop check, nothing
			// is reloaded first.
			Package currentPackage = storage.GetPackageByUId(packageUId);
			Package dependOnPackage = storage.GetPackageByUId(dependOnPackageUId);
			return ValidateWithCollectingMessages(validationMessages, () => {
				CheckNoSelfDependency(currentPackage, dependOnPackage);
				CheckNoDependencyOnCustom(currentPackage, dependOnPackage);
				// This check adds the new dependency to the model before looking for loops, so the
				// model keeps it after the call.
				CheckNoCircularDependency(currentPackage, dependOnPackage, storage.Packages);
			});
		}

		/// <inheritdoc/>
		public bool ValidatePackagesDependencies(IEnumerable<Package> packages,
				ICollection<ItemValidationMessage> validationMessages) {
			ValidateUtilities.CheckArgumentNull(packages, nameof(packages));
			ValidateUtilities.CheckArgumentNull(validationMessages, nameof(validationMessages));
			// Checks the given packages for dependency loops only; a loop becomes an error on the
			// first package of the loop.
			return ValidateWithCollectingMessages(validationMessages, () => {
				CheckNoCircularDependencies(packages);
			});
		}

		#endregion
	}

	#endregion
}
