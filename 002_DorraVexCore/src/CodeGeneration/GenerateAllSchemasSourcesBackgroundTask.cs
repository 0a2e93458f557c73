/*
 * Rebuilds the generated sources of all schemas as a background task. Run subscribes to the
 * InstallError event of the injected package install utilities to collect the names of failed
 * schemas, then calls InstallAllSchemasAssociatedData. Afterwards it publishes a reminding
 * notification built from those names through MessageHub. The static IsRunning flag lets other
 * code see that a rebuild is in progress.
 */
namespace DorraVex.Core.CodeGeneration
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Common.Messaging;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Reminding;
	using DorraVex.Core.Tasks;

	#endregion

	/// <summary>
	/// Представляет фоновую задачу, во время выполнения которой все схемы будут пересобраны.
	/// </summary>
	internal class GenerateAllSchemasSourcesBackgroundTask : IBackgroundTask<object>, IUserConnectionRequired
	{

		#region Fields: Private

		private readonly IPackageInstallUtilities _packageInstallUtilities;

		#endregion

		private UserConnection _userConnection;

		#region Constructors: Public

		public GenerateAllSchemasSourcesBackgroundTask(IPackageInstallUtilities packageInstallUtilities) {
			_packageInstallUtilities = packageInstallUtilities.EnsureDependencyNotNull("packageInstallUtilities");
			// Package logging is attached to the utilities in the constructor, so every later Run
			// logs through the same instance.
			PackageInstallUtilitiesExtensions.AddPackagesLogging(_packageInstallUtilities);
		}

		#endregion


		/// <summary>
		/// It is static, so it is shared by all instances rather than kept per task; Run clears it
		/// in its finally block even when the install throws.
		/// </summary>
		public static bool IsRunning { get; private set;}

		#region Methods: Private

		private INotification CreateNotification(ICollection<string> failedSchemaNames) {
			// An empty list yields the success text. Otherwise the error text is formatted with
			// the failed names passed through ConcatIfNotEmpty with the ", " separator.
			var message = failedSchemaNames.Count == 0
				? (string)new LocalizableString("DorraVex.Core",
					"PackageInstallUtilities.Message.GenerateAllSchemasSourcesCompleted.Success")
				: string.Format((string)new LocalizableString("DorraVex.Core",
						"PackageInstallUtilities.Message.GenerateAllSchemasSourcesCompleted.Error"),
					failedSchemaNames.ConcatIfNotEmpty(", ", 5));
			return new BaseRemindingNotification() {
				UserConnection = _userConnection,
				Message = message
			};
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Run(object parameters) {
			var failedSchemaNames = new List<string>();
			// The handler closes over this local list, so each run collects only its own failures.
			// Removing the handler in finally keeps repeated runs from stacking handlers on the
			// shared utilities.
			EventHandler<InstallErrorEventArgs> onInstallError = (_, args) => failedSchemaNames.Add(args.Name);
			_packageInstallUtilities.InstallError += onInstallError;
			try {
				IsRunning = true;
				_packageInstallUtilities.InstallAllSchemasAssociatedData(true);
				IsRunning = false;
				// This is reached only when the install returns normally; an exception skips the
				// notification and propagates after the finally block.
				MessageHub.Instance.Publish(CreateNotification(failedSchemaNames));
			} finally {
				IsRunning = false;
				_packageInstallUtilities.InstallError -= onInstallError;
			}
		}

		/// <summary>
		/// The user connection must be set before Run, because the notification copies it and is
		/// published at the end of every run that completes.
		/// </summary>
		public void SetUserConnection(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

	}

}
