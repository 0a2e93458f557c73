/*
 * Subscribes handlers to the four install events of a package installer, writing each event to the
 * "Packages" logger; calls vanish unless DEBUG is defined.
 */
using System;
using System.Diagnostics;

namespace DorraVex.Core.Packages
{

	using global::Common.Logging;

	internal static class PackageInstallUtilitiesExtensions
	{

		#region Methods: Public

		/// <summary>
		/// The calling build's symbols decide this, so release callers skip the subscription
		/// entirely.
		/// </summary>
		[Conditional("DEBUG")]
		public static void AddPackagesLogging(this IPackageInstallUtilities source)
		{
			var logger = LogManager.GetLogger("Packages");
			source.InstallStart += (sender, args) => logger.Info($"InstallStart: {args.OperationType}");
			source.InstallFinish += (sender, args) => logger.Info($"InstallFinish: {args.OperationType}");
			source.InstallSuccess += (sender, args) => logger.Debug($"InstallSuccess: {args.PackageName}.{args.Name} ({args.UId})");
			// The exception goes as a separate argument, so the logger records it alongside the
			// message.
			source.InstallError += (sender, args) => logger.Error($"InstallError: {args.PackageName}.{args.Name} ({args.UId})", args.Exception);
		}

		#endregion

	}

}
