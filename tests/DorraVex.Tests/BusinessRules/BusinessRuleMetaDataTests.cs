/*
 * Builds one business-rule case on the SysAdminUnit schema, with a comparison condition on
 * SysAdminUnitTypeValue and a default-value action on TimeZoneId. Each test writes it to JSON
 * metadata, reads it back, or clones it, then compares the result with the source. Results are
 * compared as tuples built by Describe, so equality is by value and not by object identity. One
 * test also checks which property names the JSON leaves out.
 */
namespace DorraVex.Tests.BusinessRules
{
	using System.Collections.Generic;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Conditions;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Actions;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Cases;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Conditions;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Expressions;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Writes a business-rule case on the system schema SysAdminUnit to JSON metadata and reads it back.
	/// </summary>
	[Collection("AppConnection")]
	public class BusinessRuleMetaDataTests
	{

		private readonly EntitySchema _schema;

		/// <summary>
		/// The schema comes from the shared app connection of the "AppConnection" collection, so
		/// every constant, expression and read case in a test uses this one instance.
		/// </summary>
		public BusinessRuleMetaDataTests(PostgreSqlApp app) {
			_schema = app.UserConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit");
		}

		/// <summary>
		/// The data value type is found by name but stored only as its UId; Describe reads the
		/// type's Name back through DataValueType.
		/// </summary>
		private ConstantBusinessRuleExpression CreateConstant(string dataValueTypeName, object value) {
			return new ConstantBusinessRuleExpression {
				EntitySchema = _schema,
				DataValueTypeUId = _schema.DataValueTypeManager.GetInstanceByName(dataValueTypeName).UId,
				Value = value
			};
		}

		// When SysAdminUnitTypeValue = 4, TimeZoneId defaults to "UTC".
		private BusinessRuleCase CreateCase(DefaultValueBusinessRuleAction action) {
			// The action comes from the caller so a test can preset Enabled and Description; only
			// the schema, column and value are filled in here.
			action.EntitySchema = _schema;
			action.ColumnUId = _schema.Columns.GetByName("TimeZoneId").UId;
			action.Value = CreateConstant("ShortText", "UTC");
			return new BusinessRuleCase {
				EntitySchema = _schema,
				Condition = new ComparisonBusinessRuleCondition {
					EntitySchema = _schema,
					LeftExpression = new ColumnBusinessRuleExpression {
						EntitySchema = _schema,
						ColumnMetaPath = _schema.Columns.GetByName("SysAdminUnitTypeValue").UId.ToString()
					},
					RightExpression = CreateConstant("Integer", 4)
				},
				Executable = action
			};
		}

		private static string Write(MetaItem item) {
			using (var output = new StringWriter()) {
				// The writer's using block closes before output.ToString(), so the text is taken
				// only after the writer is disposed.
				using (var writer = new JsonDataWriter(new JsonDataWriterSettings(), output)) {
					item.WriteMetaData(writer);
				}
				return output.ToString();
			}
		}

		private BusinessRuleCase Read(string metaData) {
			// The case is given the schema before ReadMetaData; the read expressions then point at
			// this same schema instance, which the first test checks with Assert.Same.
			var read = new BusinessRuleCase { EntitySchema = _schema };
			using (var reader = new JsonDataReader(new StringReader(metaData))) {
				// The reader is moved to its first token before the case reads its metadata.
				reader.Read();
				read.ReadMetaData(reader);
			}
			return read;
		}

		private static object Describe(ConstantBusinessRuleExpression constant) {
			// For the condition's right side this gives ("Integer", 4).
			return (constant.DataValueType.Name, constant.Value);
		}

		private static object Describe(BusinessRuleCase ruleCase) {
			var condition = (ComparisonBusinessRuleCondition)ruleCase.Condition;
			var action = (DefaultValueBusinessRuleAction)ruleCase.Executable;
			EntitySchemaColumn leftColumn = condition.EntitySchema.GetSchemaColumnByMetaPath(
				((ColumnBusinessRuleExpression)condition.LeftExpression).ColumnMetaPath);
			// The tuple holds the left column name, comparison type, right constant, action
			// column, Enabled, description text and action constant, so one Assert.Equal checks
			// them all.
			return (leftColumn.Name, condition.ComparisonType,
				Describe((ConstantBusinessRuleExpression)condition.RightExpression),
				action.Column.Name, action.Enabled, action.Description.Value,
				Describe((ConstantBusinessRuleExpression)action.Value));
		}

		[Fact]
		public void Case_WriteThenRead_GivesSameConditionAndAction() {
			BusinessRuleCase ruleCase = CreateCase(new DefaultValueBusinessRuleAction());
			BusinessRuleCase read = Read(Write(ruleCase));
			Assert.Equal(Describe(ruleCase), Describe(read));
			var condition = (ComparisonBusinessRuleCondition)read.Condition;
			// The copy's constant is set to 5 while the read condition must still hold 4, so the
			// clone does not share the right expression, yet it keeps the same schema.
			var copy = (ComparisonBusinessRuleCondition)condition.Clone();
			((ConstantBusinessRuleExpression)copy.RightExpression).Value = 5;
			Assert.Equal(4, ((ConstantBusinessRuleExpression)condition.RightExpression).Value);
			Assert.Same(_schema, copy.RightExpression.EntitySchema);
		}

		[Fact]
		public void Case_CloneThenEditCondition_LeavesSourceCondition() {
			BusinessRuleCase ruleCase = CreateCase(new DefaultValueBusinessRuleAction());
			// Here the whole right expression of the case copy is replaced; the source still
			// holding 4 shows the copy has its own condition.
			var copy = (BusinessRuleCase)ruleCase.Clone();
			((ComparisonBusinessRuleCondition)copy.Condition).RightExpression = CreateConstant("Integer", 5);
			Assert.Equal(4, ((ConstantBusinessRuleExpression)((ComparisonBusinessRuleCondition)ruleCase.Condition).RightExpression).Value);
		}

		[Fact]
		public void Case_WriteThenRead_KeepsConditionsOfGroup() {
			BusinessRuleCase ruleCase = CreateCase(new DefaultValueBusinessRuleAction());
			var comparison = (ComparisonBusinessRuleCondition)ruleCase.Condition;
			// The second comparison differs only by its constant 6; the Or group must come back
			// with the items in order, giving 4 then 6.
			var otherComparison = (ComparisonBusinessRuleCondition)comparison.Clone();
			otherComparison.RightExpression = CreateConstant("Integer", 6);
			ruleCase.Condition = new BusinessRuleConditionGroup {
				EntitySchema = _schema,
				LogicalOperation = BusinessRuleLogicalOperation.Or,
				Items = new List<BaseBusinessRuleCondition> { comparison, otherComparison }
			};
			var group = (BusinessRuleConditionGroup)Read(Write(ruleCase)).Condition;
			Assert.Equal(BusinessRuleLogicalOperation.Or, group.LogicalOperation);
			Assert.Equal(new object[] { 4, 6 }, group.Items.ConvertAll(item =>
				((ConstantBusinessRuleExpression)((ComparisonBusinessRuleCondition)item).RightExpression).Value));
		}

		[Fact]
		public void Action_DefaultsOmittedOnWrite_OthersKeptOnRead() {
			// An action left as constructed and a comparison type left unset write none of the
			// three names checked below.
			string metaData = Write(CreateCase(new DefaultValueBusinessRuleAction()));
			Assert.DoesNotContain("Enabled", metaData);
			Assert.DoesNotContain("Description", metaData);
			Assert.DoesNotContain("ComparisonType", metaData);
			// Enabled false and a description must be written and read back, giving the same
			// Describe tuple.
			BusinessRuleCase ruleCase = CreateCase(new DefaultValueBusinessRuleAction {
				Enabled = false, Description = new LocalizableString("Time zone of new units")
			});
			Assert.Equal(Describe(ruleCase), Describe(Read(Write(ruleCase))));
		}

	}
}
