/*
 * Validates a source package storage against a target storage. Validate sets the source to load
 * schema properties, composes source into target through the composer, and then runs the validator
 * with only schema validation enabled, returning its result. While the validator runs, each failed
 * item check is written to the logger as a warning.
 */
using DorraVex.Common;
using Common.Logging;

namespace DorraVex.Core.Packages.Validation
{
    internal class PackageValidationManager : IPackageValidationManager
	{
		#region Fields:Private
		private readonly IPackageValidator _packageValidator;
		private readonly IPackageStorageComposer _packageStorageComposer;
		private readonly ILog _logger;
		#endregion

		#region Constructors:Friend

		/// <summary>
		/// Every argument is required, and a null one throws ArgumentNullOrEmptyException naming
		/// it.
		/// </summary>
		internal PackageValidationManager(IPackageValidator validator, IPackageStorageComposer composer, ILog logger)
		{
			_packageValidator = validator ??
				throw new ArgumentNullOrEmptyException("validator");
			_packageStorageComposer = composer ??
				throw new ArgumentNullOrEmptyException("composer");
			_logger = logger ??
				throw new ArgumentNullOrEmptyException("logger");
		}
		#endregion

		#region Constructors:Public

		/// <summary>
		/// Uses the logger named "InstallZipPackage".
		/// </summary>
		public PackageValidationManager(IPackageValidator validator, IPackageStorageComposer composer)
			: this(validator, composer, LogManager.GetLogger("InstallZipPackage"))
		{ }

		private static PackageValidationOptions CreatePackageValidationOptions()
		{
			var options = new PackageValidationOptions
			{
				ValidateHierarchy = false,
				ValidateSchemaData = false,
				ValidateSchemas = true,
				ValidateSqlScripts = false,
			};
			return options;
		}
		#endregion

		#region Methods:Private

		private bool Validate(PackageStorage sourceStorage, PackageStorage targetStorage, PackageValidationOptions packageValidationOptions)
		{
			try
			{
				// The handler is attached only for this call and detached in finally. This removes
				// it even when Validate throws and keeps repeated calls from stacking duplicate
				// handlers.
				_packageValidator.ItemValidationCheckFail += OnItemValidationCheckFail;
				return _packageValidator.Validate(sourceStorage, targetStorage, packageValidationOptions);
			}
			finally
			{
				_packageValidator.ItemValidationCheckFail -= OnItemValidationCheckFail;
			}
		}

		private void OnItemValidationCheckFail(object sender, ItemValidationCheckFailEventArgs e)
		{
			var validationMessage = e.ValidationMessage;
			var resultMessage = validationMessage.Message;
			// Logged as "[message type] message (item name)".
			_logger.Warn($"[{resultMessage.MessageType}] {resultMessage.Message} ({validationMessage.Item.Name})");
		}
		#endregion

		#region Methods:Internal

		internal static void PrepareForValidation(PackageStorage storage)
		{
			storage.LoadOptions.LoadSchemaProperties = true;
		}
		#endregion

		#region Methods:Public

		public bool Validate(PackageStorage sourceStorage, PackageStorage targetStorage)
		{
			PrepareForValidation(sourceStorage);
			_packageStorageComposer.Compose(sourceStorage, targetStorage, true);
			PackageValidationOptions packageValidationOptions = CreatePackageValidationOptions();
			return Validate(sourceStorage, targetStorage, packageValidationOptions);
		}
		#endregion
	}
}
