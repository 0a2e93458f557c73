/*
 * Builds formula JSON from small helpers for constants, column operands and arithmetic operators.
 * It checks the values that FormulaUtilities' calculator returns, both alone and when configured
 * with a column data provider over one SysAdminUnit row.
 */
namespace DorraVex.Tests.Formula
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Formula.DataProviders.DataProviderConfigs;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Calculates formula JSON through the calculator of the system user connection.
	/// </summary>
	[Collection("AppConnection")]
	public class FormulaCalculatorTests
	{

		private readonly UserConnection _userConnection;

		public FormulaCalculatorTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Serializes the value with Json.NET, so a string becomes a quoted JSON string and a
		/// number a JSON number.
		/// </summary>
		private static string Const(object value) {
			return "{\"Type\":\"Operand\",\"OperandType\":\"Const\",\"Value\":"
				+ Newtonsoft.Json.JsonConvert.SerializeObject(value) + "}";
		}

		private static string ColumnOperand(string columnPath) {
			return "{\"Type\":\"Operand\",\"OperandType\":\"Column\",\"ColumnPath\":\"" + columnPath + "\"}";
		}

		private static string Arithmetic(string operatorType, string left, string right) {
			return "{\"Type\":\"Operator\",\"OperatorType\":\"Arithmetic\",\"ArithmeticOperatorType\":\""
				+ operatorType + "\",\"LeftExpression\":" + left + ",\"RightExpression\":" + right + "}";
		}

		[Fact]
		public void Calculate_ConstantsAndColumnsOfRecord() {
			// The expected (1.5 + "2") * 4 = 14 holds only if the string constant is read as the
			// number 2 and the parentheses make the addition happen first.
			string constants = Arithmetic("Multiplication",
				"{\"Type\":\"Operator\",\"OperatorType\":\"Parentheses\",\"Expression\":"
					+ Arithmetic("Addition", Const(1.5), Const("2")) + "}",
				Const(4));
			Assert.Equal(14m, FormulaUtilities.CreateCalculator(_userConnection).Calculate(constants));
			Guid id = Guid.NewGuid();
			new Insert(_userConnection).Into("SysAdminUnit")
				.Set("Id", Column.Parameter(id))
				.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + "Formula " + id))
				.Set("SysAdminUnitTypeValue", Column.Parameter(4))
				.Execute();
			// Precalculated values act as column values of the row. The written
			// SysAdminUnitTypeValue 4 minus the precalculated ConnectionType "3" gives the
			// expected 1.
			var precalculated = new Dictionary<string, object> { { "ConnectionType", "3" } };
			object result = FormulaUtilities.CreateCalculator(_userConnection)
				.Configure(new ColumnDataProviderConfig(_userConnection, "SysAdminUnit", id, precalculated))
				.Calculate(Arithmetic("Subtraction", ColumnOperand("SysAdminUnitTypeValue"), ColumnOperand("ConnectionType")));
			Assert.Equal(1m, result);
		}

		[Fact]
		public void Calculate_DateDiffInDays() {
			string dateDiff = "{\"Type\":\"Function\",\"code\":\"DATEDIFF\",\"Arguments\":["
				+ Const("2024-01-30T18:00:00") + "," + Const("2024-03-01T12:00:00") + "," + Const("D") + "]}";
			// The span between the two constants is 30 days and 18 hours, and the expected 30
			// shows that a day difference drops the partial day.
			Assert.Equal(30L, FormulaUtilities.CreateCalculator(_userConnection).Calculate(dateDiff));
		}

	}
}
