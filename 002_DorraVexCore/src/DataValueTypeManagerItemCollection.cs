using DorraVex.Common;

namespace DorraVex.Core {
	#region Class: DataValueTypeManagerItemCollection

	/// <summary>
	/// Collection of data value type manager items.
	/// </summary>
	public class DataValueTypeManagerItemCollection: ManagerItemCollection<DataValueTypeManagerItem> { }

	#endregion
}
