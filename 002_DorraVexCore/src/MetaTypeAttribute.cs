namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Задает тип объекта при чтении из метода WriteMetaData и ReadMetaData.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
		"CA1019:DefineAccessorsForAttributeArguments",
		Justification = "В конструкторе тип параметра uid - string, а свойство UId типа Guid")]
	public sealed class MetaTypeAttribute : Attribute
	{

		#region Fields: Private

		private Guid _uid;

		#endregion

		#region Constructors: Public

		public MetaTypeAttribute(string uid) {
			// new Guid throws FormatException on malformed text. A bad value fails when the
			// attribute is instantiated through reflection, not at compile time.
			_uid = new Guid(uid);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Уникальный идентификатор объекта.
		/// </summary>
		public Guid UId {
			get {
				return _uid;
			}
		}

		#endregion
	}
}
