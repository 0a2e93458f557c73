/*
 * Prepares an EXISTS filter to be answered through a temporary table. ApplyRule reads the first
 * filter of the EXISTS subquery as the join condition and splits it into the subquery's own column
 * and the outer column. It builds two selects: one copies the subquery's matching values of that
 * column into a uniquely named temporary table, and one looks up the outer column in that table.
 * Both are stored in an option attached to the filter's first right expression. All working values
 * live in instance fields that each ApplyRule call overwrites, so calls on one instance must not
 * overlap.
 */
namespace DorraVex.Core.Entities.Optimization
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core.Entities.Optimization.Enums;
	using DorraVex.Core.Entities.Optimization.Interfaces;
	using DorraVex.Core.DB;
	using DorraVex.Common;

	/// <summary>
	/// Класс отвечает за оптимизацию фильтра EXISTS  в запросе EntitySchemaQuery
	/// разбивая запрос на 2 части:
	///		 1 - создаётся временная таблица с данными из подзапроса EXIST;
	///		 2 - модификация запроса основного запроса.
	/// </summary>
	internal class QuerySeparateModeHandler : IEntitySchemaQueryOptimizeModeHandler
	{
		private const string TempTablePrefix = "tmp";

		/// <summary>
		/// Option built for the current filter and replaced on each ApplyRule call.
		/// </summary>
		private EntitySchemaQueryExpressionSeparateOption _option;
		
		private string _tempTableName;
		
		/// <summary>
		/// Alias that the subquery's select gives its source table; the separate select's columns
		/// and conditions are renamed to it.
		/// </summary>
		private string _sourceTableAlias;
		
		/// <summary>
		/// Root schema name of the subquery, compared against expression aliases when renaming.
		/// </summary>
		private string _sourceTableName;
		
		private UserConnection _userConnection;
		
		private void SetSeparateExpression(EntitySchemaQueryFilter filterItem)
		{
			filterItem.RightExpressions.First().SeparateOption = _option;
		}

		/// <summary>
		/// Order matters: the schema columns and source alias must be known before the separate
		/// query is built, and the temp table name before both selects. If the subquery has no
		/// plain first filter, nothing is attached and the filter stays unchanged.
		/// </summary>
		private void InitSeparateOption(EntitySchemaQueryFilter filterItem)
		{
			_option = new EntitySchemaQueryExpressionSeparateOption();
			if (!InitSchemaColumns(filterItem))
			{
				return;
			}
			EntitySchemaQuery esq = InitSeparateEntitySchemaQuery(filterItem);
			_sourceTableName = esq.RootSchema.Name;
			_tempTableName = GenerateTempTableName(esq.RootSchema.Name);
			InitSeparateSelect(esq);
			InitReferenceSelect();
			SetSeparateExpression(filterItem);
		}

		private void InitSeparateSelect(EntitySchemaQuery esq)
		{
			// Wraps the generated select so its rows go into the temporary table, with parameters
			// inlined as values.
			var separateSelect = new Select(esq.GetSelectQuery(_userConnection))
				.Into(_tempTableName, ModifyQuerySourceType.TemporaryTable);
			FormatSourceAliases(separateSelect);
			separateSelect.BuildParametersAsValue = true;
			separateSelect.InitializeParameters();
			_option.SeparateSelect = separateSelect;
		}

		/// <summary>
		/// The column check uses the source expression's schema name, which is read before the
		/// alias itself is replaced at the end.
		/// </summary>
		private void FormatSourceAliases(Select separateSelect)
		{
			foreach (var column in separateSelect.Columns)
			{
				if (column.SourceAlias == separateSelect.SourceExpression.SchemaName)
				{
					column.SourceAlias = _sourceTableAlias;
				}
			}
			FormConditionAlias(separateSelect.Condition);
			separateSelect.SourceExpression.Alias = _sourceTableAlias;
		}

		/// <summary>
		/// Walks the condition tree: nested groups recurse, EXISTS conditions recurse into the
		/// subselect of their first right expression, and other conditions have their left and
		/// right expressions renamed.
		/// </summary>
		private void FormConditionAlias(QueryCondition conditions)
		{
			foreach (var condition in conditions)
			{
				if (CollectionUtilities.IsNotEmpty(condition))
				{
					FormConditionAlias(condition);
				}
				else if (condition.ConditionType == QueryConditionType.Exist)
				{
					Select subSelect = condition.RightExpressions.First().SubSelect;
					FormConditionAlias(subSelect.Condition);
				}
				else
				{
					FormatExpression(condition.LeftExpression);
					FormatExpressions(condition.RightExpressions);
				}
			}
		}

		private void FormatExpressions(QueryColumnExpressionCollection expressions)
		{
			foreach (var expression in expressions)
			{
				FormatExpression(expression);
			}
		}

		private void FormatExpression(QueryColumnExpression expression)
		{
			// A function expression is not renamed itself; its argument expressions are,
			// recursively.
			if (expression.ExpressionType == QueryColumnExpressionType.Function)
			{
				FormatExpressions(expression.Function.GetQueryColumnExpressions());
				return;
			}
			// Only expressions that name the root table directly get the alias; references to
			// joined tables keep theirs.
			if (expression?.SourceAlias == _sourceTableName)
			{
				expression.SourceAlias = _sourceTableAlias;
			}
		}

		private void InitReferenceSelect()
		{
			EntitySchemaColumn referenceColumn = _option.ReferenceSchemaColumn;
			EntitySchemaColumn rootColumn = _option.RootSchemaColumn;
			// Selects the root column from the temp table where it equals the outer reference
			// column qualified by that column's schema name, so this select is correlated with the
			// outer query. Example: for a subquery on Contact joined by Contact.AccountId =
			// Account.Id, it reads AccountId from the temp table where it equals Account.Id.
			Select referenceSelect = new Select(_userConnection)
				.Column(_tempTableName, rootColumn.ColumnValueName)
				.From(_tempTableName, QuerySourceExpressionType.TemporaryTable).As(_tempTableName)
				.Where(_tempTableName, rootColumn.ColumnValueName)
				.IsEqual(referenceColumn.ParentSchema.Name, referenceColumn.ColumnValueName) as Select;
			_option.ReferenceSelect = referenceSelect;
		}

		private string GenerateTempTableName(string rootSchemaName)
		{
			// Example: for root schema Contact the name is tmp, then 32 hex digits of a new Guid,
			// then Contact, so each call gets its own table name.
			return TempTablePrefix + Guid.NewGuid().ToString("N") + rootSchemaName;
		}

		private EntitySchemaQuery InitSeparateEntitySchemaQuery(EntitySchemaQueryFilter item)
		{
			// New query on the subquery's root schema that selects only the join column and drops
			// rows where that column is null.
			EntitySchemaQuery sourceEsq = item.RightExpressions.First().SubQuery;
			var esq = new EntitySchemaQuery(sourceEsq.RootSchema) { IgnoreDisplayValues = true };
			esq.AddColumn(_option.RootSchemaColumn.Name);
			esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.IsNotNull,
				_option.RootSchemaColumn.Name));
			// The first filter is the join condition, already turned into the reference select, so
			// only the remaining filters are copied.
			IEnumerable<IEntitySchemaQueryFilterItem> sourceFilters = sourceEsq.Filters.Skip(1);
			if (sourceFilters.Any())
			{
				esq.Filters.AddRange(sourceFilters);
			}
			return esq;
		}

		/// <summary>
		/// Returns false when the subquery is missing or its first item is not a plain filter.
		/// </summary>
		private bool InitSchemaColumns(EntitySchemaQueryFilter item)
		{
			var esq = item.RightExpressions.First().SubQuery;
			var joinFilter = esq?.Filters.First() as EntitySchemaQueryFilter;
			if (joinFilter == null)
			{
				return false;
			}
			// The alias is read from the select generated for the original subquery.
			_sourceTableAlias = esq.GetSelectQuery(_userConnection).SourceExpression.Alias;
			EntitySchemaColumn leftExpressionColumn = joinFilter.LeftExpression.SchemaColumn;
			EntitySchemaColumn rightExpressionColumn = joinFilter.RightExpressions.First().SchemaColumn;
			// The side whose column belongs to the subquery root schema becomes the root column
			// and the other side the reference column; if the left side is not from the root
			// schema, the right side is taken as root without a check.
			EntitySchemaColumn rootSchemaColumn = leftExpressionColumn.ParentSchema == esq.RootSchema
				? leftExpressionColumn : rightExpressionColumn;
			EntitySchemaColumn referenceSchemaColumn = leftExpressionColumn != rootSchemaColumn
				? leftExpressionColumn : rightExpressionColumn;
			_option.RootSchemaColumn = rootSchemaColumn;
			_option.ReferenceSchemaColumn = referenceSchemaColumn;
			return true;
		}

		/// <summary>
		/// Модифицирует фильтры запроса EntitySchemaQuery, обрезая значения EXISTS,
		/// добавляя из него значения в необходимые колонки.
		/// </summary>
		/// <param name="userConnection">Экземпляр класса UserConnection</param>
		/// <param name="filter">Фильтр запроса EntitySchemaQuery.</param>
		public void ApplyRule(UserConnection userConnection, EntitySchemaQueryFilter filter)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
			InitSeparateOption(filter);
		}

		public OptimizeFilterMode GetOptimizeFilterMode()
		{
			return OptimizeFilterMode.SeparateQuery;
		}
	}
}
