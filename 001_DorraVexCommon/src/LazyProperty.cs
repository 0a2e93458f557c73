namespace DorraVex.Common
{
	using System;

	#region Class: LazyProperty

	/// <summary>
	/// Свойство объекта, значение которого хранится до создания объекта и передается ему при создании.
	/// </summary>
	/// <typeparam name="TOwner">Тип объекта.</typeparam>
	/// <typeparam name="TValue">Тип значения.</typeparam>
	public class LazyProperty<TOwner, TValue> : ILazyProperty<TOwner> where TOwner : class
	{

		#region Fields: Private

		private readonly Func<TOwner, TValue> _getter;
		private readonly Action<TOwner, TValue> _setter;
		private TValue _value;
		private bool _hasValue;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает свойство с функциями чтения и записи значения объекта.
		/// </summary>
		/// <param name="getter">Чтение значения объекта.</param>
		/// <param name="setter">Запись значения объекту.</param>
		public LazyProperty(Func<TOwner, TValue> getter, Action<TOwner, TValue> setter) {
			_getter = getter;
			_setter = setter;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the value of the instance when it exists, else the value stored for it; with neither
		/// the instance is created by <paramref name="getInstance"/>.
		/// </summary>
		public TValue GetValue(TOwner instance, Func<TOwner> getInstance) {
			if (instance == null && _hasValue) {
				return _value;
			}
			return _getter(instance ?? getInstance());
		}

		/// <summary>
		/// Writes the value to the instance when it exists, else stores it until <see cref="InitValue"/>.
		/// </summary>
		public void SetValue(TOwner instance, TValue value) {
			if (instance != null) {
				_setter(instance, value);
				return;
			}
			_value = value;
			_hasValue = true;
		}

		/// <inheritdoc />
		public void InitValue(TOwner instance) {
			if (!_hasValue || instance == null) {
				return;
			}
			_setter(instance, _value);
			_value = default(TValue);
			_hasValue = false;
		}

		#endregion

	}

	#endregion

}
