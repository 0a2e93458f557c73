/*
 * Turns process element filters, stored as JSON of the Filters contract, into entity schema query
 * filter groups, and rewrites them with the process parameter values they name filled in. A string
 * that starts with the final activity status marker takes its own path in each conversion: it
 * becomes a filter on the activity result column, or is passed through unchanged. Parameter values
 * come from the process that owns the activity; without such a process, each item's own Value is
 * used.
 */
[assembly: DorraVex.Core.Attributes.PackageReferenceAssembly(DorraVex.Core.Attributes.RefAssemblyMarker.DIBindings)]

namespace DorraVex.Nui.ServiceModel.DataContract
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Process;
	using Newtonsoft.Json;

	#region Class: ProcessDataContractFilterConverter

	/// <summary>
	/// Converts the <see cref="Filters"/> of process elements, and the final activity status filter, to filters of
	/// entity schema queries; puts the values of the process parameters that they name into them.
	/// </summary>
	[DefaultBinding(typeof(IProcessDataContractFilterConverter))]
	[DefaultBinding(typeof(IProcessDataSourceFiltersConverter))]
	internal class ProcessDataContractFilterConverter : IInternalDataContractFilterConverter,
		IProcessDataSourceFiltersConverter
	{

		#region Fields: Private

		/// <summary>
		/// Statuses whose activity status ids the final status filter matches; a status with no
		/// entry in the engine's status map is left out.
		/// </summary>
		private static readonly ProcessStatus[] _finalStatuses = {
			ProcessStatus.Done, ProcessStatus.Error, ProcessStatus.Cancelled
		};

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public ProcessDataContractFilterConverter(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		private static bool GetIsFinalActivityStatusFilter(string serializedFilters) {
			return serializedFilters.StartsWith(ProcessConvertorUtilities.FinalActivityStatusFilterMarker,
				StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Adds the type name of each object to the JSON, so serialized values carry their types.
		/// </summary>
		private static string Serialize(Filters filters) {
			return JsonConvert.SerializeObject(filters,
				new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
		}

		/// <summary>
		/// Filter of the activities whose result column holds the activity status of a final process status.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateFinalActivityStatusFilter(EntitySchemaQuery esq,
				string serializedFilters) {
			// The text after the marker and one separator character is the column UId, in the form
			// that GetActivityFinalStatusFilter writes, marker + ":" + UId; new Guid throws if
			// that text is not a valid Guid.
			var resultColumnUId = new Guid(
				serializedFilters.Substring(ProcessConvertorUtilities.FinalActivityStatusFilterMarker.Length + 1));
			Dictionary<ProcessStatus, Guid> activityStatuses =
				_userConnection.ProcessEngine.ProcessActivityStatus;
			// The result column is compared with the mapped activity status ids of Done, Error and
			// Cancelled, passed as several parameter values.
			return esq.CreateFilterWithParameters(FilterComparisonType.Equal,
				esq.RootSchema.Columns.GetByUId(resultColumnUId).Name,
				_finalStatuses.Where(activityStatuses.ContainsKey).Select(status => (object)activityStatuses[status]));
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool GetIsDataContractFilter(string dataSourceFilters) {
			return ProcessConvertorUtilities.GetIsDataContractFilter(dataSourceFilters);
		}

		/// <inheritdoc />
		public IEntitySchemaQueryFilterItem ConvertToEntitySchemaQueryFilterItem(EntitySchemaQuery esq,
				string serializedFilters) {
			return ConvertToEntitySchemaQueryFilterItem(esq, null, serializedFilters);
		}

		/// <inheritdoc />
		public IEntitySchemaQueryFilterItem ConvertToEntitySchemaQueryFilterItem(EntitySchemaQuery esq,
				Process processActivityOwner, string serializedFilters) {
			// The marker check runs before deserialization, because the marker form is not JSON of
			// the Filters contract.
			if (GetIsFinalActivityStatusFilter(serializedFilters)) {
				return CreateFinalActivityStatusFilter(esq, serializedFilters);
			}
			Filters filters = JsonConvert.DeserializeObject<Filters>(serializedFilters);
			var group = new EntitySchemaQueryFilterCollection(esq, filters.LogicalOperation);
			foreach (Filter filter in filters.Items) {
				// With no owner process or no parameter name, the stored Value is used; otherwise
				// the parameter's current value replaces it.
				object value = processActivityOwner == null || filter.ParameterName.IsNullOrEmpty()
					? filter.Value
					: processActivityOwner.GetParameterValue<object>(filter.ParameterName);
				group.Add(esq.CreateFilterWithParameters(filter.ComparisonType, filter.ColumnPath, value));
			}
			return group;
		}

		/// <inheritdoc />
		public string ConvertToProcessDataContractFilters(Process processActivityOwner, string dataSourceFilters) {
			if (GetIsFinalActivityStatusFilter(dataSourceFilters)) {
				return dataSourceFilters;
			}
			Filters filters = JsonConvert.DeserializeObject<Filters>(dataSourceFilters);
			// Only items that name a parameter are rewritten.
			foreach (Filter filter in filters.Items.Where(item => item.ParameterName.IsNotNullOrEmpty())) {
				filter.Value = processActivityOwner.GetParameterValue<object>(filter.ParameterName);
				// The name is cleared after its value is stored, so a later conversion of the
				// result uses the stored value and no longer reads the parameter.
				filter.ParameterName = null;
			}
			return Serialize(filters);
		}

		/// <inheritdoc />
		public string GetActivityFinalStatusFilter(Guid resultColumnUId, Entity activity) {
			// CreateFinalActivityStatusFilter reads this form back by skipping the marker and the
			// colon.
			return ProcessConvertorUtilities.FinalActivityStatusFilterMarker + ":" + resultColumnUId;
		}

		/// <inheritdoc />
		public IList<Guid> GetColumnsUIds(string serializedFilters) {
			Filters filters = JsonConvert.DeserializeObject<Filters>(serializedFilters);
			EntitySchema schema = _userConnection.EntitySchemaManager.GetInstanceByName(filters.RootSchemaName);
			// Only the first segment of each path is resolved on the root schema, e.g.
			// "Owner.Name" gives the UId of the "Owner" column; repeated columns are listed once.
			return filters.Items.Select(filter => schema.Columns.GetByName(filter.ColumnPath.Split('.')[0]).UId)
				.Distinct().ToList();
		}

		/// <summary>
		/// Gives the filters that are not data contract filters as they are.
		/// </summary>
		public string ConvertToProcessDataSourceFilters(ProcessActivity processElement, Guid entitySchemaUId,
				string dataSourceFilters) {
			return dataSourceFilters;
		}

		#endregion

	}

	#endregion

}
