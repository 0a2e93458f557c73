namespace DorraVex.Core
{
	using System;
	using System.IO;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;

	/// <summary>
	/// Тип данных "Двоичные данные".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	[IsBaseDBType]
	public class BinaryDataValueType : DBDataValueType
	{

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="BinaryDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public BinaryDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DorraVex.Core.DataValueType.BinaryDataValueTypeUId;
			Name = BinaryTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "BinaryDataValueType.Caption");
			// Values are handled as streams, not byte arrays.
			ValueType = typeof(Stream);
		}

		#endregion
		
		#region Properties: Public
		

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.BLOB";
			}
		}

		/// <summary>
		/// Признак двоичных данных.
		/// </summary>
		public override bool IsBinary {
			get {
				return true;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Создает объект редактора типа данных.
		/// </summary>
		/// <returns>Тип данных колонки.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor("MemoEdit", "memoedit");
		}

		protected override void InitializeDBData(DBEngine dbEngine) {
			dbEngine.InitializeDataValueDbData(this);
		}

		#endregion
		
		#region Methods: Public

		/// <summary>
		/// Метод преобразования типизированного значения в тип, подходящий для записи в БД.
		/// </summary>
		/// <param name="userConnection">Модель подключения.</param>
		/// <param name="value">Значение, которое нужно преобразовать.</param>
		public override object GetValueForSave(UserConnection userConnection, object value) {
			// Null is saved as an empty byte array rather than DBNull, so a cleared binary column
			// holds zero bytes.
			return (value == null) ? new byte[0] : base.GetValueForSave(userConnection, value);
		}

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildBinaryDataValueTypeSqlText(sb, this);
		}

		#endregion
		
	}

}
