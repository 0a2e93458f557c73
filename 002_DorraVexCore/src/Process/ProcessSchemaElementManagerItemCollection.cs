namespace DorraVex.Core.Process
{
	/// <summary>
	/// Коллекция элементов менеджера бизнес-процессов.
	/// </summary>
	public class ProcessSchemaElementManagerItemCollection
			: ManagerItemCollection<ProcessSchemaElementManagerItem>
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса
		/// <see cref="ProcessSchemaElementManagerItemCollection"/>.
		/// </summary>
		/// <param name="manager">Менеджер бизнес-процессов.</param>
		public ProcessSchemaElementManagerItemCollection(ProcessSchemaElementManager manager) {
			// Keeps a link back to the owning manager; the collection itself adds no other
			// behaviour.
			_manager = manager;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Менеджер бизнес-процессов.
		/// </summary>
		public ProcessSchemaElementManager Manager {
			get {
				return _manager;
			}
		}

		#endregion

		#region Fields: Private

		private readonly ProcessSchemaElementManager _manager;

		#endregion
	}
}
