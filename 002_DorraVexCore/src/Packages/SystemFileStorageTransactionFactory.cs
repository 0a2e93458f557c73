/*
 * Builds a file storage transaction from a system user connection.
 */
namespace DorraVex.Core.Packages
{
	using DorraVex.Core.Packages.FileStorage;

	internal delegate IFileStorageTransaction SystemFileStorageTransactionFactory(SystemUserConnection userConnection);
}
