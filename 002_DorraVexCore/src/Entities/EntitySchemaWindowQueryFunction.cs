/*
 * Window function expression: it holds three optional sub-expressions (the inner function, the
 * partition and the order), deep-copies them when cloned, and writes and reads them as named
 * metadata objects. After the base class handles a metadata value, ApplyMetaDataValue picks the
 * sub-expression by the reader's current name. CreateQueryColumnExpression turns the three into a
 * WindowQueryFunction for a query column. It throws when InnerFunction is null, and
 * GetResultDataValueType and GetCaption also read InnerFunction.
 */
namespace DorraVex.Core.Entities
{
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: EntitySchemaWindowQueryFunction

	/// <summary>
	/// Window function: an inner function computed over the rows of a partition, in an order.
	/// </summary>
	public class EntitySchemaWindowQueryFunction : EntitySchemaQueryFunction
	{

		#region Constants: Private

		/// <summary>
		/// These keys tag each sub-expression's object in metadata. WriteMetaData and
		/// ApplyMetaDataValue must use the same keys, so changing one stops earlier metadata from
		/// being read back.
		/// </summary>
		private const string InnerFunctionPropertyName = "W1";
		private const string PartitionByExpressionPropertyName = "W2";
		private const string OrderByExpressionPropertyName = "W3";

		#endregion

		#region Constructors: Public

		public EntitySchemaWindowQueryFunction(EntitySchemaQuery parentQuery)
				: base(parentQuery) {
		}

		public EntitySchemaWindowQueryFunction(EntitySchemaWindowQueryFunction source)
				: base(source) {
			// CloneExpression gives the copy its own expression objects, so editing one function
			// leaves the other unchanged; a null stays null.
			InnerFunction = CloneExpression(source.InnerFunction);
			PartitionByExpression = CloneExpression(source.PartitionByExpression);
			OrderByExpression = CloneExpression(source.OrderByExpression);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Alias of the inner function.
		/// </summary>
		public override string QueryAlias {
			get {
				// The result is "Window" when either InnerFunction or its Function is null.
				return InnerFunction?.Function?.QueryAlias ?? "Window";
			}
		}

		/// <summary>
		/// Expression of the inner function.
		/// </summary>
		public EntitySchemaQueryExpression InnerFunction { get; set; }

		/// <summary>
		/// Expression that the rows are partitioned by; none for all rows.
		/// </summary>
		public EntitySchemaQueryExpression PartitionByExpression { get; set; }

		/// <summary>
		/// Expression that the rows of a partition are ordered by; none for no order.
		/// </summary>
		public EntitySchemaQueryExpression OrderByExpression { get; set; }

		#endregion

		#region Methods: Private

		private static EntitySchemaQueryExpression CloneExpression(EntitySchemaQueryExpression expression) {
			return expression == null ? null : new EntitySchemaQueryExpression(expression);
		}

		/// <summary>
		/// The reader must stand on the named object. The method steps into it, lets the expression
		/// read its fields, then steps out, so the caller goes on after the object.
		/// </summary>
		private static EntitySchemaQueryExpression ReadExpression(DataReader reader) {
			var expression = new EntitySchemaQueryExpression();
			reader.ReadInto();
			expression.ReadMetaData(reader);
			reader.ReadOut();
			return expression;
		}

		private static void WriteExpression(DataWriter writer, string propertyName,
				EntitySchemaQueryExpression expression) {
			// Nothing is written for a null expression, so after a read the property stays null
			// because its name never appears.
			if (expression == null) {
				return;
			}
			writer.WriteStartObject(propertyName);
			expression.WriteMetaData(writer);
			writer.WriteFinishObject();
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			// The base class reads its own values first; names other than the three keys are
			// ignored here.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case InnerFunctionPropertyName:
					InnerFunction = ReadExpression(reader);
					break;
				case PartitionByExpressionPropertyName:
					PartitionByExpression = ReadExpression(reader);
					break;
				case OrderByExpressionPropertyName:
					OrderByExpression = ReadExpression(reader);
					break;
			}
		}

		/// <summary>
		/// Joined expressions are collected from each sub-expression that is set, in the order
		/// inner, partition, order.
		/// </summary>
		internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			InnerFunction?.AddUsingJoinedExpressions(expressions);
			PartitionByExpression?.AddUsingJoinedExpressions(expressions);
			OrderByExpression?.AddUsingJoinedExpressions(expressions);
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			WriteExpression(writer, InnerFunctionPropertyName, InnerFunction);
			WriteExpression(writer, PartitionByExpressionPropertyName, PartitionByExpression);
			WriteExpression(writer, OrderByExpressionPropertyName, OrderByExpression);
		}

		/// <summary>
		/// The inner function is required.
		/// </summary>
		public override QueryColumnExpression CreateQueryColumnExpression(DBSecurityEngine dbSecurityEngine) {
			if (InnerFunction == null) {
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core",
						"Common.Exception.FunctionArgumentIsUndefined"), "InnerFunction");
			}
			// Only the Function of the inner query column is used. Partition and order are passed
			// as whole query column expressions, or as null when unset.
			QueryFunction innerFunction = InnerFunction.CreateQueryColumnExpression(dbSecurityEngine).Function;
			return new QueryColumnExpression(new WindowQueryFunction(innerFunction,
				PartitionByExpression?.CreateQueryColumnExpression(dbSecurityEngine),
				OrderByExpression?.CreateQueryColumnExpression(dbSecurityEngine)));
		}

		public override EntitySchemaQueryExpressionCollection GetArguments() {
			// Sub-expressions that are set are appended after the base arguments in fixed order;
			// for example, with only InnerFunction set the result is the base arguments plus one.
			EntitySchemaQueryExpressionCollection expressions = base.GetArguments();
			foreach (EntitySchemaQueryExpression expression in new[] { InnerFunction, PartitionByExpression,
					OrderByExpression }) {
				if (expression != null) {
					expressions.Add(expression);
				}
			}
			return expressions;
		}

		/// <summary>
		/// The result type is the type of the inner function.
		/// </summary>
		public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			// InnerFunction must be set before this is called.
			return InnerFunction.GetResultDataValueType(dataValueTypeManager);
		}

		public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
			// Any data value type is accepted.
			return true;
		}

		public override string GetCaption() {
			return InnerFunction.GetCaption();
		}

		public override object Clone() {
			return new EntitySchemaWindowQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
