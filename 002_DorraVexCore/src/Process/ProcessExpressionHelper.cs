namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	#region Classes: ProcessExpressionHelper

	/// <summary>
	/// Класс, предоставляющий методы для выражений программной логики.
	/// </summary>
	internal class ProcessExpressionHelper
	{
		#region Methods: Internal

		/// <summary>
		/// Определяет, что тип fromType - целое число и его можно неявно привести к toType. 
		/// </summary>
		/// <param name="fromType">Исходный тип.</param>
		/// <param name="toType">Тип-приемник.</param>
		/// <returns>true - тип fromType - целое число и его можно неявно привести к toType; иначе - false.</returns>
		internal static bool GetIsImplicitlyCastCompatibleTypesForInt(Type fromType, Type toType) =>
			fromType == typeof(int) && (toType == typeof(double) || toType == typeof(decimal));

		/// <summary>
		/// Определяет, что тип fromType - список и его можно неявно привести к toType. 
		/// </summary>
		/// <param name="fromType">Исходный тип.</param>
		/// <param name="toType">Тип-приемник.</param>
		/// <returns>true - тип fromType - список и его можно неявно привести к toType; иначе - false.</returns>
		internal static bool GetIsImplicitlyCastCompatibleTypesForList(Type fromType, Type toType) =>
			fromType == typeof(IObjectList) && toType == typeof(ICompositeObjectList<ICompositeObject>) ||
			fromType == typeof(ICompositeObjectList<ICompositeObject>) && toType == typeof(IObjectList);

		#endregion
	}

	#endregion
}
