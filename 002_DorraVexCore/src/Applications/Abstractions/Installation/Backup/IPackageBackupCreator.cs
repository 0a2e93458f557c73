/*
 * Declares the contract that backs up packages, taking source, temp-file and backup paths plus a
 * code.
 */
namespace DorraVex.Core.Applications.Abstractions.Installation.Backup
{
	internal interface IPackageBackupCreator
	{
		void CreateBackup(string sourcePackagesPath, string tempFilesPath, string backupPath, string code);
	}
}
