/*
 * Builds an INSERT command whose values are held either as one row or, once Values() has been
 * called, as a list of rows. Set always writes into the current ColumnValues, while Values()
 * starts a new row and appends it, so Values().Set(...).Values().Set(...) produces two rows. The
 * SQL builders and GetUsingParameters read whichever form is active, and the bulk methods split a
 * sequence of rows into batches of bounded size.
 */
namespace DorraVex.Core.DB {
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using DorraVex.Common;

	public class Insert: BaseInsert, IDBCommand {

		#region Fields: Private

		/// <summary>
		/// The row that Set writes to; it is created on first read and replaced by each Values()
		/// call.
		/// </summary>
		private ModifyQueryColumnValueCollection _columnValues;
		/// <summary>
		/// Rows of a multi-row insert; this stays empty until Values() is called.
		/// </summary>
		private List<ModifyQueryColumnValueCollection> _columnValuesCollection;

		#endregion

		#region Constructors: Internal

		internal Insert() {
		}

		#endregion

		#region Constructors: Public

		public Insert(UserConnection userConnection) : base(userConnection) {
		}

		public Insert(Insert source) : base(source) {
			ModifyQueryColumnValueCollection sourceColumnValues = source.ColumnValues;
			if (sourceColumnValues != null) {
				ColumnValues = new ModifyQueryColumnValueCollection(sourceColumnValues);
			}
			foreach (ModifyQueryColumnValueCollection rowValues in source.ColumnValuesCollection) {
				// When the source's current row is also an entry in its row list, the clone puts
				// its own copied ColumnValues into that slot instead of a second copy. This keeps
				// the link, so later Set calls on the clone still land in its last row.
				ColumnValuesCollection.Add(ReferenceEquals(rowValues, sourceColumnValues)
					? ColumnValues
					: new ModifyQueryColumnValueCollection(rowValues));
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Becomes true once Values() has added a row; from then on the standalone ColumnValues is
		/// read only as part of the list.
		/// </summary>
		internal bool UseMultiRowInsert => ColumnValuesCollection.Any();

		#endregion

		#region Properties: Public

		public ModifyQueryColumnValueCollection ColumnValues {
			get {
				return _columnValues ?? (_columnValues = new ModifyQueryColumnValueCollection());
			}
			private set {
				_columnValues = value;
			}
		}


		public List<ModifyQueryColumnValueCollection> ColumnValuesCollection {
			get {
				return _columnValuesCollection ?? (_columnValuesCollection = new List<ModifyQueryColumnValueCollection>());
			}
			private set {
				_columnValuesCollection = value;
			}
		}

		#endregion

		#region Methods: Internal

		internal void BulkExecute<T>(IEnumerable<T> values, int maxBulkCount, Action<Insert, T> setParameterValue) {
			Insert batchInsert = this;
			foreach (T value in values) {
				// A batch is flushed when it already holds maxBulkCount rows, before the next row
				// is added, and rows already in this instance count toward the first batch. For
				// example, 5 values with a maxBulkCount of 2 run inserts of 2, 2 and 1 rows. Later
				// batches are new Inserts that carry only the connection and the Source.
				if (batchInsert.ColumnValuesCollection.Count >= maxBulkCount) {
					batchInsert.Execute();
					batchInsert = new Insert(UserConnection).Into(Source);
				}
				setParameterValue(batchInsert.Values(), value);
			}
			// The last partial batch runs only if it has rows, so an empty sequence on an Insert
			// with no rows executes nothing.
			if (batchInsert.ColumnValuesCollection.Count > 0) {
				batchInsert.Execute();
			}
		}

		/// <summary>
		/// Same batching as BulkExecute, awaiting each batch so batches run one after another.
		/// </summary>
		internal async Task BulkExecuteAsync<T>(IEnumerable<T> values, int maxBulkCount, Action<Insert, T> setParameterValue) {
			Insert batchInsert = this;
			foreach (T value in values) {
				if (batchInsert.ColumnValuesCollection.Count >= maxBulkCount) {
					await batchInsert.ExecuteAsync();
					batchInsert = new Insert(UserConnection).Into(Source);
				}
				setParameterValue(batchInsert.Values(), value);
			}
			if (batchInsert.ColumnValuesCollection.Count > 0) {
				await batchInsert.ExecuteAsync();
			}
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new Insert(this);
		}

		public override string GetSqlText() {
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}

		public override void BuildSqlText(StringBuilder sb) {
			InitializeParameters();
			DBEngine.BuildQuerySqlText(sb, this);
		}

		public override QueryParameterCollection GetUsingParameters() {
			QueryParameterCollection parameters = base.GetUsingParameters();
			// In multi-row mode, parameters come from every row in list order. Values set before
			// the first Values() call sit in a collection that Values() replaced, so they are not
			// gathered.
			if (UseMultiRowInsert) {
				foreach (ModifyQueryColumnValueCollection columnValues in ColumnValuesCollection) {
					QueryParameterUtilities.AddUsingParameters(columnValues, parameters);
				}
				return parameters;
			}
			QueryParameterUtilities.AddUsingParameters(ColumnValues, parameters);
			return parameters;
		}


		#endregion

		#region Methods: Public

		public Insert Into(string schemaName) {
			Source = new ModifyQuerySource(schemaName);
			return this;
		}

		public Insert Into(ModifyQuerySource source) {
			Source = source;
			return this;
		}

		public Insert Set(string sourceColumnAlias, Select subSelect) {
			ColumnValues.Add(sourceColumnAlias, new QueryColumnExpression(subSelect));
			return this;
		}

		public Insert Set(string sourceColumnAlias, Query subSelectQuery) {
			ColumnValues.Add(sourceColumnAlias, new QueryColumnExpression(subSelectQuery));
			return this;
		}

		public Insert Set(string sourceColumnAlias, QueryColumnExpression columnExpression) {
			ColumnValues.Add(sourceColumnAlias, columnExpression);
			return this;
		}

		public Insert Set(string sourceColumnAlias, IQueryColumnExpressionConvertible expression) {
			ColumnValues.Add(sourceColumnAlias, expression);
			return this;
		}

		public Insert Set(string sourceColumnAlias, QueryParameter parameter) {
			ColumnValues.Add(sourceColumnAlias, new QueryColumnExpression(parameter));
			return this;
		}

		public Insert Values() {
			// Opens a new row and makes it current, so the following Set calls fill this row.
			ColumnValues = new ModifyQueryColumnValueCollection();
			ColumnValuesCollection.Add(ColumnValues);
			return this;
		}

		#endregion

	}

}
