/*
 * Attaches table hints to queries. WithHints appends the given hints to the main source of a
 * Select, Join, Delete or Update and returns the same query for chaining; a query with no source
 * is left as it is. SpecifyNoLockHints walks a Select or UpdateSelect tree through its source,
 * columns, conditions, joins, unions, sub-selects, function arguments, arithmetic operands and
 * CASE branches, adding a NoLock hint to each table source when the flag is true and removing it
 * when false. Hints exposes shared ForceSeek, NoLock and RowLock instances and builds a new
 * IndexHint on each call.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;

#endregion

namespace DorraVex.Core.DB
{
	#region Class: HintsHelper

	public static class HintsHelper
	{

		#region Methods: Private

		/// <summary>
		/// Only expression kinds that can contain a sub-select are descended into; every other kind
		/// ends the walk here.
		/// </summary>
		private static void SpecifyNoLockHints(QueryColumnExpression column, bool useHint) {
			if (column == null) {
				return;
			}
			switch (column.ExpressionType) {
				case QueryColumnExpressionType.SubSelect:
					SpecifyNoLockHints(column.SubSelect, useHint);
					break;
				case QueryColumnExpressionType.Function:
					SpecifyNoLockHints(column.Function, useHint);
					break;
				case QueryColumnExpressionType.ArithmeticOperation:
					SpecifyNoLockHints(column.LeftArithmeticOperand, useHint);
					SpecifyNoLockHints(column.RightArithmeticOperand, useHint);
					break;
				case QueryColumnExpressionType.Case:
					SpecifyNoLockHints(column.Case, useHint);
					break;
			}
		}

		private static void SpecifyNoLockHints(QueryFunction columnFunction, bool useHint) {
			if (columnFunction == null) {
				return;
			}
			foreach (QueryColumnExpression functionArgument in columnFunction.GetQueryColumnExpressions()) {
				SpecifyNoLockHints(functionArgument, useHint);
			}
		}

		/// <summary>
		/// Visits the left side, each right expression and then the nested conditions, because a
		/// condition is itself a collection of conditions.
		/// </summary>
		private static void SpecifyNoLockHints(QueryCondition condition, bool useHint) {
			if (condition == null) {
				return;
			}
			SpecifyNoLockHints(condition.LeftExpression, useHint);
			if (condition.HasRightExpressions) {
				foreach (QueryColumnExpression entry in condition.RightExpressions) {
					SpecifyNoLockHints(entry, useHint);
					if (entry.SeparateModeOption != null) {
						// Separate-mode selects always get NoLock added, whatever useHint is, so a
						// call with false still leaves these hinted.
						SpecifyNoLockHints(entry.SeparateModeOption.SeparateSelect, true);
						SpecifyNoLockHints(entry.SeparateModeOption.ReferenceSelect, true);
					}
				}
			}
			foreach (QueryCondition conditionItem in condition) {
				SpecifyNoLockHints(conditionItem, useHint);
			}
		}

		private static void SpecifyNoLockHints(QueryCase caseExpression, bool useHint) {
			if (caseExpression == null) {
				return;
			}
			SpecifyNoLockHints(caseExpression.ElseExpression, useHint);
			foreach (QueryCaseItem item in caseExpression) {
				SpecifyNoLockHints(item.Condition, useHint);
				SpecifyNoLockHints(item.ResultExpression, useHint);
			}
		}

		private static void SpecifyNoLockHints(SelectQueryCollection selectCollection, bool useHint) {
			if (selectCollection.IsNullOrEmpty()) {
				return;
			}
			foreach (Select selectQuery in selectCollection) {
				SpecifyNoLockHints(selectQuery, useHint);
			}
		}

		private static void SpecifyNoLockHints(JoinCollection joinCollection, bool useHint) {
			if (joinCollection.IsNullOrEmpty()) {
				return;
			}
			foreach (Join join in joinCollection) {
				SwitchNoLockHintsState(join.SourceExpression, useHint);
				SpecifyNoLockHints(join.Condition, useHint);
			}
		}

		private static void SpecifyNoLockHints(QueryColumnExpressionCollection columnCollection, bool useHint) {
			if (columnCollection.IsNullOrEmpty()) {
				return;
			}
			foreach (QueryColumnExpression column in columnCollection) {
				SpecifyNoLockHints(column, useHint);
			}
		}

		/// <summary>
		/// Only a Table source gets or loses the hint, while a sub-select source is walked instead.
		/// The existing hint is found by HintType and added or removed only when the state differs,
		/// so repeated calls never add a second NoLock.
		/// </summary>
		private static void SwitchNoLockHintsState(QuerySourceExpression expression, bool state) {
			if (expression.ExpressionType == QuerySourceExpressionType.Table) {
				var noLockHint = expression.Hints.FirstOrDefault(item => item.HintType == HintType.NoLock) as NoLockHint;
				if (!state && noLockHint != null) {
					expression.Hints.Remove(noLockHint);
				} else if (state && noLockHint == null) {
					expression.Hints.Add(new NoLockHint());
				}
			}
			if (expression.SubSelect != null) {
				SpecifyNoLockHints(expression.SubSelect, state);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Hints are appended as given, with no duplicate check; passing a shared instance such as
		/// Hints.NoLock puts the same object into several collections.
		/// </summary>
		public static Select WithHints(this Select source, params BaseHint[] hints) {
			if (source.SourceExpression != null) {
				source.SourceExpression.Hints.AddRange(hints);
			}
			return source;
		}

		public static Join WithHints(this Join source, params BaseHint[] hints) {
			if (source.SourceExpression != null) {
				source.SourceExpression.Hints.AddRange(hints);
			}
			return source;
		}

		/// <summary>
		/// Delete and Update keep their hints on Source rather than on SourceExpression.
		/// </summary>
		public static Delete WithHints(this Delete source, params BaseHint[] hints) {
			if (source.Source != null) {
				source.Source.Hints.AddRange(hints);
			}
			return source;
		}

		public static Update WithHints(this Update source, params BaseHint[] hints) {
			if (source.Source != null) {
				source.Source.Hints.AddRange(hints);
			}
			return source;
		}

		/// <summary>
		/// Adds NOLOCK hints to the query and its sub-queries; only the MS SQL engine writes them into
		/// the SQL text.
		/// </summary>
		public static void SpecifyNoLockHints(this Select source, bool hintIfMsSql = true) {
			if (source == null) {
				return;
			}
			// With the default true every table in the tree gets NoLock; false strips it from the
			// whole tree.
			SwitchNoLockHintsState(source.SourceExpression, hintIfMsSql);
			SpecifyNoLockHints(source.Columns, hintIfMsSql);
			if (source.HasCondition) {
				SpecifyNoLockHints(source.Condition, hintIfMsSql);
			}
			if (source.HasJoins) {
				SpecifyNoLockHints(source.Joins, hintIfMsSql);
			}
			if (source.HasUnionQueries) {
				SpecifyNoLockHints(source.UnionQueries, hintIfMsSql);
			}
		}

		public static void SpecifyNoLockHints(this UpdateSelect source, bool useHint) {
			if (source == null) {
				return;
			}
			SwitchNoLockHintsState(source.SourceExpression, useHint);
			if (source.HasCondition) {
				SpecifyNoLockHints(source.Condition, useHint);
			}
			if (source.HasJoins) {
				SpecifyNoLockHints(source.Joins, useHint);
			}
		}

		/// <summary>
		/// Shorthand that adds the hints.
		/// </summary>
		public static void SpecifyNoLockHints(this UpdateSelect source) {
			SpecifyNoLockHints(source, true);
		}

		#endregion

	}

	#endregion

	#region Class: Hints

	public static class Hints
	{

		#region Fields: Private

		/// <summary>
		/// One object per hint kind is reused by every caller, since these hints hold no state of
		/// their own.
		/// </summary>
		private static readonly ForceSeekHint _forceSeekHint = new ForceSeekHint();

		private static readonly NoLockHint _noLockHint = new NoLockHint();

		private static readonly RowLockHint _rowLockHint = new RowLockHint();

		#endregion

		#region Properties: Public

		public static ForceSeekHint ForceSeek => _forceSeekHint;

		public static NoLockHint NoLock => _noLockHint;

		public static RowLockHint RowLock => _rowLockHint;

		#endregion

		#region Methods: Public

		/// <summary>
		/// A new hint is built on each call because IndexHint carries an index name.
		/// </summary>
		public static IndexHint Index(string name) {
			return new IndexHint(name);
		}

		#endregion

	}

	#endregion

}
