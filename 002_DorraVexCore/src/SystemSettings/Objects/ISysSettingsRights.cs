/*
 * Cloneable pair of read and read-write operation codes with an emptiness flag.
 */
namespace DorraVex.Core.SystemSettings.Objects
{
	using System;

	public interface ISysSettingsRights : ICloneable
	{
		#region Properties: Public

		string ReadOperationCode { get; }
		string ReadWriteOperationCode { get; }

		bool IsEmpty { get; }

		#endregion
	}
}
