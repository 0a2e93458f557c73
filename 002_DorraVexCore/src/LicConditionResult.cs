namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Результат проверки условия ограничения на количество лицензий
	/// </summary>
	[Serializable]
	class LicConditionResult
	{
		#region Propeties : Public
		/// <summary>
		/// Ограничение по количеству лицензий
		/// </summary>
		public int Count
		{
			get;
			set;
		}

		/// <summary>
		/// Дата актуализации 
		/// </summary>
		public DateTime ActualizationDate
		{
			get;
			set;
		}
		#endregion
	}
}
