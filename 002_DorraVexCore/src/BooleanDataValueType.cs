namespace DorraVex.Core
{
	using System;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Data type for boolean value.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	[IsBaseDBType]
	public class BooleanDataValueType : DBDataValueType
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanDataValueType" /> class.
		/// </summary>
		/// <param name="dataValueTypeManager">Data type manager.</param>
		public BooleanDataValueType(DataValueTypeManager dataValueTypeManager): base(dataValueTypeManager) {
			// The UId and name come from shared constants, so other code can recognise boolean
			// columns without looking up this class.
			UId = DorraVex.Core.DataValueType.BooleanDataValueTypeUId;
			Name = BooleanTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "BooleanDataValueType.Caption");
			ValueType = typeof(Boolean);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Captions are held as localizable strings. The setter merges a new value into the
		/// existing one instead of replacing the resource.
		/// </summary>
		private LocalizableString _trueCaption = new LocalizableString("DorraVex.Core", "BooleanDataValueType.TrueCaption");

		/// <summary>
		/// Алтернативное представление истинного значения.
		/// </summary>
		public string TrueCaption {
			get {
				return (string)_trueCaption;
			}
			set {
				_trueCaption = LocalizableString.Merge(_trueCaption, value);
			}
		}


		private LocalizableString _falseCaption = new LocalizableString("DorraVex.Core", "BooleanDataValueType.FalseCaption");

		/// <summary>
		/// Представление ложного значения.
		/// </summary>
		public string FalseCaption {
			get {
				return (string)_falseCaption;
			}
			set {
				_falseCaption = LocalizableString.Merge(_falseCaption, value);
			}
		}


		private LocalizableString _nullCaption = new LocalizableString("DorraVex.Core", "BooleanDataValueType.NullCaption");

		/// <summary>
		/// Представление неопределенного значения.
		/// </summary>
		public string NullCaption {
			get {
				return (string)_nullCaption;
			}
			set {
				_nullCaption = LocalizableString.Merge(_nullCaption, value);
			}
		}
		
		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.BOOLEAN";
			}
		}

		/// <summary>
		/// Default value.
		/// </summary>
		public override object DefValue {
			get {
				// A missing boolean never reaches callers as null. GetValueForLoad falls back to
				// this false value when the database returns DBNull.
				return false;
			}
		}

		/// <summary>
		/// Возвращает или задает флаг, показывающий, что в БД содержится 
		/// таблица, поля которой соответствуют значениям перечисления.
		/// </summary>
		public override bool IsDBLevelRequired {
			get {
				return true;
			}
		}
		
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Metod created data type editor.
		/// </summary>
		/// <returns>Instance of <see cref="DataValueTypeEditor" /> class.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// The first argument names the editor control and the second names the client editor.
			return new DataValueTypeEditor("CheckBox", "checkbox");
		}

		protected override void InitializeDBData(DBEngine dbEngine) {
			dbEngine.InitializeDataValueDbData(this);
		}

		#endregion

		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildBooleanDataValueTypeSqlText(sb, this);
		}

		/// <summary>
		/// Метод подгрузки данных.
		/// </summary>
		/// <param name="userConnection">Модель подключения.</param>
		/// <param name="value">Подгружаемое значение.</param>
		public override object GetValueForLoad(UserConnection userConnection, object value) {
			// A DBNull from the database becomes DefValue (false). Any other value goes through
			// the connection's converter, because providers store booleans in different forms.
			if (!DBNull.Value.Equals(value)) {
				return userConnection.DBTypeConverter.DBValueToBool(value);
			}
			return DefValue;
		}
		
		#endregion
		
	}
	
}
