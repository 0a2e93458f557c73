namespace DorraVex.Core.DB {

	using System;

	public class ModifyQuerySource : ICloneable {

		private string _schemaName;

		private HintCollection _hints;

		/// <summary>
		/// Chains through the public constructors, which set RegularTable first, so the given type
		/// must be assigned afterwards to override it.
		/// </summary>
		internal ModifyQuerySource(string schemaName, ModifyQuerySourceType type) : this(schemaName) {
			ModifyQuerySourceType = type;
		}

		public ModifyQuerySource() {
			ModifyQuerySourceType = ModifyQuerySourceType.RegularTable;
		}

		public ModifyQuerySource(string schemaName) : this() {
			SchemaName = schemaName;
		}

		public ModifyQuerySource(ModifyQuerySource source) : this(source.SchemaName, source.ModifyQuerySourceType) {
			if (source.HasHints) {
				_hints = new HintCollection(source._hints);
			}
		}

		internal ModifyQuerySourceType ModifyQuerySourceType {
			get;
			set;
		}

		public string SchemaName {
			get {
				return _schemaName;
			}
			set {
				// The check runs before the value is stored, so a rejected name never reaches the
				// query text.
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_schemaName = value;
			}
		}

		/// <summary>
		/// Список табличных подсказок (hints).
		/// </summary>
		/// <remarks>
		/// Подсказки не являются частью SQL-стандарта. Условные примеры для СУБД MS SQL:
		/// NOLOCK, UPDLOCK.
		/// </remarks>
		public HintCollection Hints {
			get {
				// Created on first read, so sources that never touch hints allocate no collection.
				return _hints ?? (_hints = new HintCollection());
			}
		}

		/// <summary>Признак того, что были заданы табличные подсказки (hints).</summary>
		public bool HasHints {
			// Reads the field rather than Hints so that the check does not create an empty
			// collection.
			get { return _hints != null && _hints.Count > 0; }
		}

		#region Interface: ICloneable

		public object Clone() {
			return new ModifyQuerySource(this);
		}

		#endregion

	}

}
