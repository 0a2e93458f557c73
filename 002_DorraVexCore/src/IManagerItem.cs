namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Предоставляет доступ к элементу метаданных.
	/// </summary>
	public interface IManagerItem
	{

		#region Properties: Public

		/// <summary>
		/// Идентификатор.
		/// </summary>
		Guid Id {
			// Id, UId and RealUId are separate identifiers. Lookups by UId and by real UId go
			// through different members of the manager.
			get; set;
		}

		/// <summary>
		/// Уникальный глобальный идентификатор.
		/// </summary>
		Guid UId {
			get; set;
		}

		/// <summary>
		/// Реальный уникальный глобальный идентификатор.
		/// </summary>
		Guid RealUId {
			get; set;
		}

		/// <summary>
		/// Имя.
		/// </summary>
		string Name {
			get; set;
		}

		/// <summary>
		/// Заголовок.
		/// </summary>
		LocalizableString Caption {
			get; set;
		}

		/// <summary>
		/// Instance.
		/// </summary>
		object Instance {
			// Instance and SafeInstance are separate settable slots.
			get; set;
		}

		/// <summary>
		/// Доступный instance.
		/// </summary>
		object SafeInstance {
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
