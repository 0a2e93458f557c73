namespace DorraVex.Core.Process
{
	using System.Diagnostics;

	[DebuggerDisplay("Value = {Value}, State = {State}")]
	class ValueChangeTracker<T, TState>
	{
		/// <summary>
		/// Метод объявлен виртуальным для поддержки логики отслеживания
		/// изменения значения поля. В унаследованном классе можно определить
		/// метод, который будет вызываться при любом обращении к полю <see cref="Value"/>.
		/// Таким образом можно реализовать ленивую загрузку данных при обращений
		/// к полю или любую другую логику.
		/// </summary>
		internal virtual T Value
		{
			get; set;
		}

		/// <summary>
		/// State is stored apart from Value; setting Value leaves State unchanged.
		/// </summary>
		internal TState State
		{
			get; set;
		}
	}
}
