/*
 * Holds a client unit schema's parameters and gives each inserted parameter the collection's data
 * value type manager when it lacks one. Copying builds a new parameter from each source item under
 * the source's parent schema and manager. Localization calls pass to each parameter in turn, with
 * resource groups keyed by each parameter's UId.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;
using Newtonsoft.Json.Linq;
using DorraVex.Common;
using DorraVex.Core.Process;

#endregion

namespace DorraVex.Core
{
	#region Class: ClientUnitSchemaParameterCollection

	[MetaType("{D83D6207-4460-49BC-B9F1-06745567E932}")]
	public class ClientUnitSchemaParameterCollection: ProcessSchemaFactoryMetaItemCollection<ClientUnitSchemaParameter>, ICloneable {

		#region Constructors: Public

		public ClientUnitSchemaParameterCollection() {}

		/// <summary>
		/// The manager is set before the loop so InsertItem can pass it to any copied parameter
		/// that arrives without one.
		/// </summary>
		public ClientUnitSchemaParameterCollection(ClientUnitSchemaParameterCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			DataValueTypeManager = source.DataValueTypeManager;
			foreach (ClientUnitSchemaParameter sourceSchemaParameter in source) {
				Add(new ClientUnitSchemaParameter(sourceSchemaParameter));
			}
		}

		#endregion

		#region Properties: Public

		public DataValueTypeManager DataValueTypeManager {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// A manager already on the item is kept; only a null one is replaced, possibly with null
		/// again.
		/// </summary>
		protected override void InsertItem(int index, ClientUnitSchemaParameter item) {
			if (item.DataValueTypeManager == null) {
				item.DataValueTypeManager = DataValueTypeManager;
			}
			base.InsertItem(index, item);
		}

		#endregion

		#region Methods: Internal

		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName) {
			foreach (ClientUnitSchemaParameter item in this) {
				// For group "Params" and a parameter UId U, that parameter's group becomes
				// "Params.U".
				item.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName + "." + item.UId);
			}
		}

		internal void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			foreach (ClientUnitSchemaParameter item in this) {
				item.GetLocalizableValues(values, includeInherited);
			}
		}

		internal void LoadLocalizableValues() {
			LoadLocalizableValues(GeneralResourceStorage.Cultures);
		}

		internal void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			foreach (ClientUnitSchemaParameter item in this) {
				// After the item loads, its caption is cast to LocalizableValue and, unless null,
				// loads the given cultures.
				item.LoadLocalizableValues();
				((LocalizableValue)item.Caption)?.LoadCultureValues(culturesInfo);
			}
		}

		#endregion

		#region Methods: Public

		public object Clone() {
			return new ClientUnitSchemaParameterCollection(this);
		}

		#endregion

	}

	#endregion

}
