namespace DorraVex.Common
{
	using System.Collections.Generic;

	#region Class: DataNodeCursor

	/// <summary>
	/// Позиция чтения в дереве <see cref="DataNode"/>: уровни, в которые выполнен вход, и текущий узел
	/// на каждом из них.
	/// </summary>
	internal sealed class DataNodeCursor
	{

		#region Class: Level

		private sealed class Level
		{
			public DataNode Node;
			public int Index;
			/// <summary>
			/// The level was entered by ReadNextCollectionItem, not by ReadInto, so it is left by it too.
			/// </summary>
			public bool IsImplicit;
		}

		#endregion

		#region Fields: Private

		private readonly Stack<Level> _levels = new Stack<Level>();

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Ставит позицию перед первым значением корневого узла.
		/// </summary>
		public DataNodeCursor(DataNode root) {
			_levels.Push(new Level { Node = root ?? new DataNode { Children = new List<DataNode>() }, Index = -1 });
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Текущий узел; null перед первым и после последнего значения.
		/// </summary>
		public DataNode Current {
			get {
				Level level = _levels.Peek();
				List<DataNode> children = level.Node.Children;
				return children != null && level.Index >= 0 && level.Index < children.Count
					? children[level.Index]
					: null;
			}
		}

		/// <summary>
		/// Имя текущего узла; null, если узла нет.
		/// </summary>
		public string CurrentName {
			get {
				DataNode current = Current;
				return current == null ? null : current.Name ?? string.Empty;
			}
		}

		#endregion

		#region Methods: Private

		private void Enter(DataNode node, bool isImplicit) {
			_levels.Push(new Level {
				Node = node != null && node.Children != null ? node : new DataNode { Children = new List<DataNode>() },
				Index = -1,
				IsImplicit = isImplicit
			});
		}

		private bool GetIsInCollectionItem() {
			if (_levels.Count < 2 || _levels.Peek().IsImplicit) {
				return false;
			}
			Level[] levels = _levels.ToArray();
			return levels[1].Node.IsCollection;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Переходит к следующему узлу текущего уровня.
		/// </summary>
		public string Read() {
			Level level = _levels.Peek();
			int count = level.Node.Children.Count;
			if (level.Index < count) {
				level.Index++;
			}
			return CurrentName;
		}

		/// <summary>
		/// Входит в текущий узел; у объекта встает на первое значение, у коллекции - перед первым элементом.
		/// </summary>
		public string ReadInto() {
			Enter(Current, false);
			if (!LevelNode.IsCollection) {
				_levels.Peek().Index = 0;
			}
			return CurrentName;
		}

		/// <summary>
		/// Возвращается на узел, в который был выполнен вход.
		/// </summary>
		public string ReadOut() {
			if (_levels.Count > 1) {
				_levels.Pop();
			}
			return CurrentName;
		}

		/// <summary>
		/// Переходит к следующему элементу коллекции. Если позиция стоит на самой коллекции, входит в
		/// нее и по последнему элементу выходит обратно.
		/// </summary>
		public bool ReadNextCollectionItem() {
			if (!LevelNode.IsCollection) {
				if (Current != null && Current.IsCollection) {
					Enter(Current, true);
				} else if (GetIsInCollectionItem()) {
					// An item entered and not left: like a reader of a stream, go on after it.
					_levels.Pop();
				} else {
					return false;
				}
			}
			Level level = _levels.Peek();
			int count = level.Node.Children.Count;
			if (level.Index < count) {
				level.Index++;
			}
			if (level.Index < count) {
				return true;
			}
			if (level.IsImplicit) {
				_levels.Pop();
			}
			return false;
		}

		/// <summary>
		/// Узел уровня, на котором стоит позиция.
		/// </summary>
		public DataNode LevelNode => _levels.Peek().Node;

		#endregion

	}

	#endregion

}
