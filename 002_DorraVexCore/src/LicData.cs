namespace DorraVex.Core
{
	/// <summary>
	/// Результат подсчета лицензий
	/// </summary>
	public abstract class LicData : IManagerItemInstance
	{
		#region Properties : PublicProperties
		/// <summary>
		/// Пакет лицензий
		/// </summary>
		public IManagerItem ManagerItem { get; set; }

		/// <summary>
		/// Менеджер лицензий
		/// </summary>
		public IManager Manager
		{
			get
			{
				// Reads through ManagerItem on every access and is never cached; throws
				// NullReferenceException while ManagerItem is unset.
				return ManagerItem.Manager;
			}
		}
		#endregion

	}
}
