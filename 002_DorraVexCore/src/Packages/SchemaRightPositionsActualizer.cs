/*
 * Finds schemas whose operation-right records share a Position, and renumbers one schema's records
 * into consecutive positions. The three queries are built lazily on first use and kept for the
 * life of the instance, with only their parameter values rebound on each call.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	internal class SchemaRightPositionsActualizer : ISchemaRightPositionsActualizer
	{
		private readonly UserConnection _userConnection;
		private readonly IQueryExecutor _queryExecutor;

		private Select _duplicatedPositionsSchemaUIdsSelect;
		private Select _allRightRecordsBySchemaUIdSelect;
		private Update _schemaRightPositionUpdate;

		/// <summary>
		/// These names link each query's placeholders to the SetParameterValue calls, so both sides
		/// must use the same field.
		/// </summary>
		private readonly string _schemaUIdParameterName = "SubjectSchemaUId";
		private readonly string _positionParameterName = "Position";
		private readonly string _idParameterName = "Id";

		internal SchemaRightPositionsActualizer(UserConnection userConnection, IQueryExecutor queryExecutor) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentNull(queryExecutor, nameof(queryExecutor));
			_userConnection = userConnection;
			_queryExecutor = queryExecutor;
		}


		private Select DuplicatedPositionsSchemaUIdsSelect {
			get { return _duplicatedPositionsSchemaUIdsSelect ?? (_duplicatedPositionsSchemaUIdsSelect = GetDuplicatedPositionsSchemaUIdsSelect()); }
		}

		private Select AllRightRecordsBySchemaUIdSelect {
			get { return _allRightRecordsBySchemaUIdSelect ?? (_allRightRecordsBySchemaUIdSelect = GetAllRightRecordsBySchemaUIdSelect()); }
		}

		private Update SchemaRightPositionUpdate {
			get { return _schemaRightPositionUpdate ?? (_schemaRightPositionUpdate = GetSchemaRightPositionUpdate()); }
		}


		/// <summary>
		/// Grouping by schema and position with a count above one finds each clash. Distinct lists
		/// a schema once even when several of its positions clash.
		/// </summary>
		private Select GetDuplicatedPositionsSchemaUIdsSelect() {
			var select = new Select(_userConnection)
				.Distinct()
				.Column("SubjectSchemaUId").As("SubjectSchemaUId")
				.From("SysEntitySchemaOperationRight")
				.GroupBy("SubjectSchemaUId")
				.GroupBy("Position")
				.Having(Func.Count(Column.Asterisk())).IsGreater(Column.Const(1)) as Select;
			select.InitializeParameters();
			return select;
		}

		/// <summary>
		/// Ties on Position are broken by the latest ModifiedOn, then the latest CreatedOn, so the
		/// most recently changed record in a clash gets the lower new position.
		/// </summary>
		private Select GetAllRightRecordsBySchemaUIdSelect() {
			var select = new Select(_userConnection)
				.Column("Id")
				.From("SysEntitySchemaOperationRight")
				.Where("SubjectSchemaUId").IsEqual(new QueryParameter(_schemaUIdParameterName, null))
				.OrderByAsc("Position")
				.OrderByDesc("ModifiedOn")
				.OrderByDesc("CreatedOn") as Select;
			select.InitializeParameters();
			return select;
		}

		private Update GetSchemaRightPositionUpdate() {
			var update = new Update("SysEntitySchemaOperationRight")
				.Set("Position", new QueryParameter(_positionParameterName, null, "Integer"))
				.Where("Id").IsEqual(new QueryParameter(_idParameterName, null, "Guid")) as Update;
			update.InitializeParameters();
			return update;
		}


		/// <summary>
		/// Assigns 0, 1, 2 and so on in the select's order, issuing one update per record while the
		/// reader is still open. For positions 0, 1, 1, 3 the result is 0, 1, 2, 3, with the newer
		/// of the two 1s keeping 1. A schema with no records updates nothing.
		/// </summary>
		public void ActualizePositions(Guid schemaUId) {
			AllRightRecordsBySchemaUIdSelect.SetParameterValue(_schemaUIdParameterName, schemaUId);
			var positionCounter = 0;
			_queryExecutor.ExecuteReader(AllRightRecordsBySchemaUIdSelect, dataReader => {
				while (dataReader.Read()) {
					Guid recordId = dataReader.GetColumnValue<Guid>("Id");
					SchemaRightPositionUpdate.SetParameterValue(_positionParameterName, positionCounter);
					SchemaRightPositionUpdate.SetParameterValue(_idParameterName, recordId);
					_queryExecutor.Execute(SchemaRightPositionUpdate);
					positionCounter++;
				}
			});
		}

		/// <summary>
		/// Reads every clashing schema UId into a list before returning, so the reader is closed by
		/// the time callers iterate.
		/// </summary>
		public IEnumerable<Guid> GetDuplicatedRightPositionsSchemaUIds() {
			var duplicatedRightPositionsSchemaUIds = new List<Guid>();
			_queryExecutor.ExecuteReader(DuplicatedPositionsSchemaUIdsSelect, dataReader => {
				while (dataReader.Read()) {
					Guid schemaId = dataReader.GetColumnValue<Guid>("SubjectSchemaUId");
					duplicatedRightPositionsSchemaUIds.Add(schemaId);
				}
			});
			return duplicatedRightPositionsSchemaUIds;
		}
	}
}
