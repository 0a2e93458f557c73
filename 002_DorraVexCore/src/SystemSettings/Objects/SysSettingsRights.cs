/*
 * An immutable pair of operation codes that govern read and read-write access to a system setting.
 * Copying, serialization and cloning all carry both codes.
 */
namespace DorraVex.Core.SystemSettings.Objects
{
	using System;
	using System.Runtime.Serialization;
	
	#region Class: SysSettingsRights

	[Serializable]
	public class SysSettingsRights: ISysSettingsRights, ICloneable, ISerializable
	{	
		private SysSettingsRights(ISysSettingsRights item) {
			ReadOperationCode = item.ReadOperationCode;
			ReadWriteOperationCode = item.ReadWriteOperationCode;
		}
		
		protected SysSettingsRights(SerializationInfo info, StreamingContext context) {
			ReadOperationCode = info.GetString("ReadOperationCode");
			ReadWriteOperationCode = info.GetString("ReadWriteOperationCode");
		}
		
		/// <summary>
		/// Sets both codes to null, so IsEmpty is true.
		/// </summary>
		public SysSettingsRights() : this(null, null) {
		}
		
		public SysSettingsRights(string readOperationCode, string readWriteOperationCode) {
			ReadOperationCode = readOperationCode;
			ReadWriteOperationCode = readWriteOperationCode;
		}

		#region Properties: Public

		public string ReadOperationCode {
			get;
		}

		public string ReadWriteOperationCode {
			get;
		}

		/// <summary>
		/// True only when both codes are null or empty. Setting either code is enough to make the
		/// object non-empty.
		/// </summary>
		public bool IsEmpty {
			get {
				return string.IsNullOrEmpty(ReadOperationCode) && string.IsNullOrEmpty(ReadWriteOperationCode);
			}
		}

		#endregion

		#region Methods: Public
		public object Clone() {
			return new SysSettingsRights((ISysSettingsRights)this);
		}

		/// <summary>
		/// Writes both codes, which may be null, under the names that the serialization constructor
		/// reads back with GetString.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("ReadOperationCode", ReadOperationCode);
			info.AddValue("ReadWriteOperationCode", ReadWriteOperationCode);
		}
		#endregion
	}

	#endregion
}
