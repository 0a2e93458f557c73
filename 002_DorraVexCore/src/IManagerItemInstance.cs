namespace DorraVex.Core
{
	/// <summary>
	/// Предоставляет доступ к объекту метаадаты.
	/// </summary>
	public interface IManagerItemInstance
	{

		#region Properties: Public

		/// <summary>
		/// Элемент менеджера.
		/// </summary>
		IManagerItem ManagerItem {
			// Links the object back to its manager item. The manager is read-only here.
			get; set;
		}

		/// <summary>
		/// Менеджер.
		/// </summary>
		IManager Manager {
			get;
		}

		#endregion

	}
}
