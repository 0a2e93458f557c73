/*
 * Base text value type for strings. It is Unicode by default, sized 250 and edited with the text
 * editor, and its column data and SQL text come from the DBEngine. Its default is an empty string,
 * so a missing value on save and DBNull on load both become empty text rather than null.
 */
using System;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.DB;

namespace DorraVex.Core
{
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	[IsBaseDBType]
	public class TextDataValueType : DBDataValueType {
		#region Constructors : Public

		public TextDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{8B3F29BB-EA14-4ce5-A5C5-293A929B6BA2}");
			Name = DataValueType.TextTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "TextDataValueType.Caption", true);
			Size = 250;
			IsUnicode = true;
			ValueType = typeof(string);
		}

		#endregion

		#region Properties : Public

		public override string ClientDataValueType => "DorraVex.DataValueType.TEXT";

		public override object DefValue => string.Empty;

		public override bool UseClientEncoding => true;

		public int Size {
			get;
			set;
		}

		public bool IsMaxSize {
			get;
			set;
		}

		public bool IsUnicode {
			get;
			set;
		}

		public override bool IsLocalizableText => true;

		#endregion

		#region Methods : Protected

		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor("TextEdit", "textedit");
		}

		protected override void InitializeDBData(DBEngine dbEngine)
		{
			dbEngine.InitializeDataValueDbData(this);
		}

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildTextDataValueTypeSqlText(sb, this);
		}	

		public override object GetValueForLoad(UserConnection userConnection, object value)
		{
			// Unlike the base, DBNull loads as an empty string, matching DefValue.
			return System.DBNull.Value.Equals(value) ? DefValue : value;
		}

		#endregion
	}
}
