/*
 * Builds a DELETE command on one ModifyQuerySource, which is set through From and copied by the
 * copy constructor that Clone uses. Both text builders initialize parameters before the engine
 * renders the SQL.
 */
namespace DorraVex.Core.DB {
	using System.Text;
	using DorraVex.Common;

	public class Delete : Query, IDBCommand {

		#region Constructors: Internal

		internal Delete() {
		}

		#endregion

		#region Constructors: Public

		public Delete(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		public Delete(Delete source) : base(source) {
			// The source is copied only when one is present, so the clone of a Delete without From
			// keeps a null Source rather than sharing one with the original.
			ModifyQuerySource sourceSource = source.Source;
			if (sourceSource != null) {
				Source = new ModifyQuerySource(sourceSource);
			}
		}

		#endregion

	#region Properties: Public

		public ModifyQuerySource Source { get; set; }

	#endregion

	#region Methods: Public

		public override string GetSqlText() {
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}

		public override void BuildSqlText(StringBuilder sb) {
			InitializeParameters();
			DBEngine.BuildQuerySqlText(sb, this);
		}

		public override object Clone() {
			return new Delete(this);
		}

		#endregion

		#region Methods: Public

		public Delete From(string schemaName) {
			Source = new ModifyQuerySource(schemaName);
			return this;
		}

		public Delete From(ModifyQuerySource source) {
			Source = source;
			return this;
		}

		#endregion

	}

}
