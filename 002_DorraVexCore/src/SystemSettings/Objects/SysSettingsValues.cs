/*
 * Wraps a sequence of Guid-keyed value pairs so it can be cloned and serialized. Serialization
 * always stores the pairs as an array.
 */
namespace DorraVex.Core.SystemSettings.Objects
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	
	#region Class: SysSettingsValues

	[Serializable]
	internal class SysSettingsValues: ISerializable, ICloneable
	{	
		/// <summary>
		/// ToArray gives the clone its own array of pairs. The value objects themselves are still
		/// shared with the source.
		/// </summary>
		private SysSettingsValues(SysSettingsValues item) {
			Data = item.Data.ToArray();
		}
		
		protected SysSettingsValues(SerializationInfo info, StreamingContext context) {
			Data = (KeyValuePair<Guid, object>[])info.GetValue("Data", typeof(KeyValuePair<Guid, object>[]));
		}
		
		/// <summary>
		/// Keeps the sequence as given, without copying it, so a lazy sequence is enumerated again
		/// each time Data is read.
		/// </summary>
		internal SysSettingsValues(IEnumerable<KeyValuePair<Guid, object>> data) {
			Data = data;
		}

		#region Properties: Internal

		internal IEnumerable<KeyValuePair<Guid, object>> Data {
			get;
		}

		#endregion

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Data", Data.ToArray());
		}

		public object Clone() {
			return new SysSettingsValues(this);
		}
	}

	#endregion
}
