using System;
using DorraVex.Core.DB;

namespace DorraVex.Core.Entities {

	#region Class: EntityValidationEventArgs

	/// <summary>
	/// Provides data for the <see cref="Entity.Validate"/> method.
	/// </summary>
	public class EntityValidationEventArgs : EventArgs {
		/// <summary>
		/// The collection is stored as given and not copied, so handlers add messages to the
		/// caller's instance.
		/// </summary>
		public EntityValidationEventArgs(EntityValidationMessageCollection messages) {
			Messages = messages;
		}
		
		public EntityValidationMessageCollection Messages {get; private set;}
	}
	
	#endregion

	#region Class: EntityBeforeEventArgs

	/// <summary>
	/// Provides data for the <see cref="Entity.BeforeDelete"/> event.
	/// </summary>
	public class EntityBeforeEventArgs : EventArgs {
		
		/// <summary>
		/// Untyped, unlike the Guid key in EntityErrorEventArgs and EntityAfterEventArgs.
		/// </summary>
		public object KeyValue {get; set;}

		/// <summary>
		/// Gets or sets a flag indicating whether an action related to an event is interrupted.
		/// </summary>
		public bool IsCanceled {get; set;}

		/// <summary>
		/// Gets or sets the additional conditions for processing.
		/// </summary>
		public QueryCondition AdditionalCondition {get; set;}

		/// <summary>
		/// Only assembly-internal code can set this; handlers can read it but cannot change it.
		/// </summary>
		public bool IsValidationEnabled { get; internal set; }
	}
	#endregion

	#region Class: EntitySaveErrorEventArgs

	/// <summary>
	/// Setting IsHandled is how a handler reports that it has dealt with Exception.
	/// </summary>
	public class EntitySaveErrorEventArgs : EventArgs {

		/// <summary>
		/// Gets or sets the exception that causes the error.
		/// </summary>
		public Exception Exception { get; set; }

		/// <summary>
		/// Gets or sets a flag indicating whether the exception is processed.
		/// </summary>
		public bool IsHandled { get; set; }
		
	}
	#endregion
	
	#region Class: EntityAfterEventArgs
	public class EntityAfterEventArgs : EventArgs {
		
		public EntityColumnValueCollection ModifiedColumnValues {get; set;}
		/// <summary>
		/// This is a Guid here, while EntityBeforeEventArgs exposes its key as an object.
		/// </summary>
		public Guid PrimaryColumnValue { get; set; }
	}
	#endregion
	
	#region Class: EntityErrorEventArgs

	public class EntityErrorEventArgs : EventArgs {
		
		/// <summary>
		/// Gets or sets the record primary column value.
		/// </summary>
		public Guid KeyValue {get; set;}
		
		/// <summary>
		/// Gets or sets the exception that caused the error.
		/// </summary>
		public Exception Exception {get; set;}		
	}

	#endregion

	#region Class: EntityBeforeLoadEventArgs

	/// <summary>
	/// Provides data for the <see cref="Entity.BeforeLoad"/> event.
	/// </summary>
	public class EntityBeforeLoadEventArgs : EventArgs {

		/// <summary>
		/// Gets or sets a flag indicating whether loading is interrupted.
		/// </summary>
		public bool IsCanceled {get; set;}

		/// <summary> Data source.</summary>
		public object DataSource {get; set;}

		/// <summary>
		/// Gets or sets the column mapping between the entity and data source.
		/// </summary>
		/// Key - entity column name; Value - the value comes from the data source.
		public System.Collections.Generic.IDictionary<string, string> ColumnMap {get; set;}
	}

	#endregion

	#region Class: EntityAfterLoadEventArgs

	/// <summary>
	/// Provides data for the <see cref="Entity.AfterLoad"/> event.
	/// </summary>
	public class EntityAfterLoadEventArgs : EventArgs {

		/// <summary> Data source.</summary>
		public object DataSource {get; set;}

		/// <summary>
		/// Gets or sets the column mapping between the entity and data source.
		/// </summary>
		/// Key - entity column name; Value - the value comes from the data source.
		public System.Collections.Generic.IDictionary<string, string> ColumnMap {get; set;}
	}
	#endregion

	#region Class: EntityColumnBeforeEventArgs
	/// <summary>
	/// Inherits IsCanceled, KeyValue and AdditionalCondition, so a column-level handler can cancel
	/// the same way an entity-level one can.
	/// </summary>
	public class EntityColumnBeforeEventArgs : EntityBeforeEventArgs {

		/// <summary>
		/// Gets the name of the column with the input data.
		/// </summary>
		public string ColumnValueName { get; set; }

		/// <summary>
		/// Gets or sets the column value.
		/// </summary>
		public object ColumnValue { get; set; }

		/// <summary>
		/// Only assembly-internal code can set this; for stream columns it is the content,
		/// alongside ColumnValue.
		/// </summary>
		public System.IO.Stream ColumnStreamValue { get; internal set; }

		/// <summary>
		/// Gets the name of the column to which the column is bound, according to the schema.
		/// </summary>
		public string DisplayColumnValueName { get; set; }

		/// <summary>
		/// Gets or sets the value of the display column.
		/// </summary>
		public string DisplayColumnValue { get; set; }
	}
	#endregion

	/// <summary>
	/// Inherits ModifiedColumnValues and PrimaryColumnValue and adds only the column names.
	/// </summary>
	public class EntityColumnAfterEventArgs : EntityAfterEventArgs {

		/// <summary>
		/// Gets the name of the column with the input data.
		/// </summary>
		public string ColumnValueName { get; set; }

		/// <summary>
		/// Gets the name of the column to which the column is bound, according to the schema.
		/// </summary>
		public string DisplayColumnValueName { get; set; }
	}

	#region Class: EntityCollectionItemDataWrittenEventArgs

	/// <summary>
	/// Handlers receive the item together with the writer it was written to.
	/// </summary>
	public class EntityCollectionItemDataWrittenEventArgs : EventArgs {
		public Entity Item {get; set;}
		public DorraVex.Common.DataWriter Writer {get; set;}
	}

	#endregion
}
