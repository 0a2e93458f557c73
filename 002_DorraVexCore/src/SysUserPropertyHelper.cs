/*
 * Reads and writes per-user properties of schema manager items, stored as SysSchemaUserProperty
 * rows keyed by schema and property name. Reads use entity schema queries built in layers: manager
 * name and workspace, then schema UId in the current workspace, then property name. Writes change
 * both the database rows and the item's in-memory UserProperties under one static lock, then
 * optionally invalidate the item.
 */
using DorraVex.Core.Entities;

namespace DorraVex.Core
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: SysUserPropertyHelper

	/// <summary>
	/// Represents the SysUserPropertyHelper class.
	/// </summary>
	public class SysUserPropertyHelper : ISysUserPropertyHelper
	{

		#region Fields: Private

		/// <summary>
		/// Static, so writes from every helper instance are serialized against each other, not just
		/// calls on the same object.
		/// </summary>
		private static readonly object _lockObject = new object();
		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public SysUserPropertyHelper(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Properties: Private

		private UserConnection UserConnection {
			get {
				return _userConnection;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Base query for every read: filters by the manager name of the owning schema and the
		/// workspace of its package, and selects Name and Value. A null or empty manager name or an
		/// empty workspace id throws.
		/// </summary>
		private EntitySchemaQuery CreateEsq(string managerName, Guid workspaceId) {
			ValidateUtilities.CheckArgumentNullOrEmpty(managerName, "managerName");
			ValidateUtilities.CheckArgumentEmpty(workspaceId, "workspaceId");
			var esq = new EntitySchemaQuery(UserConnection.SystemEntitySchemaManager, "SysSchemaUserProperty");
			var managerFilter = esq.CreateFilterWithParameters(FilterComparisonType.Equal, "SysSchema.ManagerName", managerName);
			esq.Filters.Add(managerFilter);
			var workspaceFilter = esq.CreateFilterWithParameters(FilterComparisonType.Equal, "SysSchema.SysPackage.SysWorkspace", workspaceId);
			esq.Filters.Add(workspaceFilter);
			esq.AddColumn("Name");
			esq.AddColumn("Value");
			return esq;
		}

		/// <summary>
		/// Takes the workspace from the current user connection, then narrows to one schema by UId;
		/// an empty UId throws.
		/// </summary>
		private EntitySchemaQuery CreateEsqBySchema(Guid schemaUId, string managerName) {
			ValidateUtilities.CheckArgumentEmpty(schemaUId, "schemaUId");
			var workspaceId = UserConnection.Workspace.Id;
			EntitySchemaQuery esq = CreateEsq(managerName, workspaceId);
			var schemaUIdFilter = esq.CreateFilterWithParameters(FilterComparisonType.Equal, "SysSchema.UId", schemaUId);
			esq.Filters.Add(schemaUIdFilter);
			return esq;
		}

		/// <summary>
		/// Adds the property name filter; GetProperty takes only the first matching row.
		/// </summary>
		private EntitySchemaQuery CreateEsqByProperty(Guid schemaUId, string propertyName, string managerName) {
			EntitySchemaQuery esq = CreateEsqBySchema(schemaUId, managerName);
			var propertyNameFilter = esq.CreateFilterWithParameters(FilterComparisonType.Equal, "Name", propertyName);
			esq.Filters.Add(propertyNameFilter);
			return esq;
		}

		/// <summary>
		/// Adds the SysSchema column so the rows can be grouped by schema, and skips display
		/// values.
		/// </summary>
		private EntitySchemaQuery CreateAllItemsEsq(string managerName, Guid workspaceId) {
			EntitySchemaQuery esq = CreateEsq(managerName, workspaceId);
			esq.IgnoreDisplayValues = true;
			esq.AddColumn("SysSchema");
			return esq;
		}

		/// <summary>
		/// Upsert: the row is looked up by schema and name; when none is found the entity is given
		/// those keys, otherwise the fetched row just gets the new Value.
		/// </summary>
		private void InternalSetProperty(Guid schemaId, string propertyName, string propertyValue) {
			var sysUserProperty = new Configuration.SysSchemaUserProperty(UserConnection);
			var primaryColumnValues = new Dictionary<string, object>(){
					{"SysSchema", schemaId},
					{"Name", propertyName}
				};
			if (!sysUserProperty.FetchFromDB(primaryColumnValues, true)) {
				sysUserProperty.SysSchemaId = schemaId;
				sysUserProperty.Name = propertyName;
			}
			sysUserProperty.Value = propertyValue;
			sysUserProperty.Save(true, true);
		}

		/// <summary>
		/// Runs without admin rights and deletes only when a matching row exists, so removing an
		/// absent property does nothing.
		/// </summary>
		private void InternalRemoveProperty(Guid schemaId, string propertyName) {
			var sysUserProperty = new Configuration.SysSchemaUserProperty(UserConnection) {
				UseAdminRights = false
			};
			var primaryColumnValues = new Dictionary<string, object>() {
				{"SysSchema", schemaId},
				{"Name", propertyName}
			};
			if (sysUserProperty.FetchFromDB(primaryColumnValues, false)) {
				sysUserProperty.Delete();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns null both when no row matches and when the stored value is null.
		/// </summary>
		public string GetProperty(ISchemaManagerItem managerItem, string propertyName) {
			var property = CreateEsqByProperty(managerItem.UId, propertyName, managerItem.ManagerName)
				.GetEntityCollection(UserConnection).FirstOrDefault() as Configuration.SysSchemaUserProperty;
			if (property == null) {
				return null;
			}
			return property.Value;
		}

		/// <summary>
		/// ToDictionary throws if two rows of the schema share a Name.
		/// </summary>
		public Dictionary<string, string> GetProperties(ISchemaManagerItem managerItem) {
			var collection = CreateEsqBySchema(managerItem.UId, managerItem.ManagerName).GetEntityCollection(UserConnection);
			return collection.Cast<Configuration.SysSchemaUserProperty>().
				ToDictionary(entity => entity.Name, entity => entity.Value);
		}

		/// <summary>
		/// Returns all user properties.
		/// </summary>
		/// <returns>Collection of user properties.</returns>
		public Dictionary<Guid, Dictionary<string, string>> GetProperties(string managerName, Guid workspaceId) {
			// Rows (A, "x"), (A, "y"), (B, "x") give two entries: A with keys x and y, B with key
			// x. Duplicate names within one schema make ToDictionary throw.
			var collection = CreateAllItemsEsq(managerName, workspaceId).GetEntityCollection(UserConnection);
			var properties = collection.Cast<Configuration.SysSchemaUserProperty>()
				.GroupBy(x => x.SysSchemaId).ToDictionary(x => x.Key, x => x.ToDictionary(y => y.Name, y => y.Value));
			return properties;
		}

		/// <summary>
		/// Sets user property value, enables caching if it is needed.
		/// </summary>
		/// <param name="managerItem">Schema manager item.</param>
		/// <param name="propertyName">Property name.</param>
		/// <param name="propertyValue">Property value.</param>
		public void SetProperty(ISchemaManagerItem managerItem, string propertyName, string propertyValue) {
			SetProperty(managerItem, propertyName, propertyValue, true);
		}

		/// <summary>
		/// Remove user property value, enables caching if it is needed.
		/// </summary>
		/// <param name="managerItem">Schema manager item.</param>
		/// <param name="propertyName">Property name.</param>
		public void RemoveProperty(ISchemaManagerItem managerItem, string propertyName) {
			// Unlike SetProperty, this deletes the row and clears the in-memory value
			// unconditionally and checks no user-property rights.
			lock (_lockObject) {
				InternalRemoveProperty(managerItem.Id, propertyName);
				managerItem.UserProperties.SetValueByName(propertyName, null);
				managerItem.Invalidate();
			}
		}

		/// <summary>
		/// Rights are checked only when the manager is an ISchemaManager. TrySetValue on the
		/// in-memory property decides the outcome: false means no change, so the database is
		/// untouched; isRemove chooses delete over upsert.
		/// </summary>
		public void SetProperty(ISchemaManagerItem managerItem, string propertyName, string propertyValue, bool invalidate) {
			lock (_lockObject) {
				(managerItem.Manager as ISchemaManager)?.CheckUserPropertyRights(_userConnection);
				if (managerItem.UserProperties.GetByName(propertyName).TrySetValue(propertyValue, out var isRemove)) {
					if (isRemove) {
						InternalRemoveProperty(managerItem.Id, propertyName);
					} else {
						InternalSetProperty(managerItem.Id, propertyName, propertyValue);
					}
					if (invalidate) {
						managerItem.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Every pair is written to the database before the in-memory values are set, with no
		/// rights check and no change detection, so unchanged values are saved too.
		/// </summary>
		public void SetProperties(ISchemaManagerItem managerItem, Dictionary<string, string> properties, bool invalidate = true) {
			lock (_lockObject) {
				foreach (KeyValuePair<string, string> property in properties) {
					InternalSetProperty(managerItem.Id, property.Key, property.Value);
				}
				managerItem.UserProperties.SetValues(properties);
				if (invalidate) {
					managerItem.Invalidate();
				}
			}
		}

		#endregion

	}

	#endregion

}
