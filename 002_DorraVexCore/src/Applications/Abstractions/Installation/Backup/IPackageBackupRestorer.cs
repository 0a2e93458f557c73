/*
 * Declares the contract that restores an app's packages from a backup path, reporting success as
 * bool.
 */
namespace DorraVex.Core.Applications.Abstractions.Installation.Backup
{
	internal interface IPackageBackupRestorer
	{
		bool RestoreFromBackup(string backupPath, string appCode);
	}
}
