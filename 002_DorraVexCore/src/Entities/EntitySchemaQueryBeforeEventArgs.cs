namespace DorraVex.Core.Entities
{
	#region Class: EntitySchemaQueryExpressionTypeBeforeChangedEventArgs

	/// <summary>
	/// Arguments for the event raised before the expression type is changed.
	/// </summary>
	public class EntitySchemaQueryExpressionTypeBeforeChangedEventArgs :
		EntitySchemaQueryExpressionTypeChangedEventArgs
	{
		/// <summary>
		/// Passes the current and proposed expression types to the base unchanged. The change has
		/// not been applied yet, so handlers can compare both values before deciding whether to
		/// cancel.
		/// </summary>
		public EntitySchemaQueryExpressionTypeBeforeChangedEventArgs(
				EntitySchemaQueryExpressionType oldValue, EntitySchemaQueryExpressionType value)
			: base(oldValue, value) {
		}
		
		/// <summary>
		/// Starts as false, so the expression type change goes ahead unless a handler sets this to
		/// true to cancel it.
		/// </summary>
		public bool Cancel {get; set;}
	}

	#endregion

	#region Class: EntitySchemaQueryExpressionCollectionBeforeEventArgs

	/// <summary>
	/// Arguments for the events raised before an expression collection is changed.
	/// </summary>
	public class EntitySchemaQueryExpressionCollectionBeforeEventArgs :
		EntitySchemaQueryExpressionCollectionEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpressionCollectionBeforeEventArgs"/> class.
		/// </summary>
		/// <param name="index">Index of the expression in the collection.</param>
		/// <param name="expression">The expression.</param>
		public EntitySchemaQueryExpressionCollectionBeforeEventArgs(int index,
				EntitySchemaQueryExpression expression) :
				base(index, expression) {
		}
	
		/// <summary>
		/// Gets or sets a value indicating whether the change to the collection should be cancelled.
		/// </summary>
		/// <value>
		///   <c>true</c> if the change should be cancelled; otherwise, <c>false</c>.
		/// </value>
		public bool Cancel { get; set; }
	}

	#endregion
}
