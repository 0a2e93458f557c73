namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Задает тип объекта при чтении из метода WriteMetaData и ReadMetaData.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
		"CA1019:DefineAccessorsForAttributeArguments",
		Justification = "В конструкторе тип параметра uid - string, а свойство UId типа Guid")]
	public sealed class MetaTypePropertyAttribute : Attribute
	{

		#region Fields: Private

		private Guid _uid;
		private string _resourceManagerName;
		private string _resourceItemName;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The uid must be parseable Guid text. A malformed value throws when the attribute is read
		/// through reflection.
		/// </summary>
		public MetaTypePropertyAttribute(string uid) {
			_uid = new Guid(uid);
		}

		public MetaTypePropertyAttribute(string uid, string sourceCollectionId) {
			_uid = new Guid(uid);
		}

		/// <summary>
		/// Only this constructor sets ResourceManagerName and ResourceItemName. With the other
		/// constructors they stay null.
		/// </summary>
		public MetaTypePropertyAttribute(string uid, string resourceManagerName, string resourceItemName) {
			_uid = new Guid(uid);
			_resourceManagerName = resourceManagerName;
			_resourceItemName = resourceItemName;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Спец. свойство - список элементов.
		/// </summary>
		public bool IsExtraProperty {
			get;
			set;
		}

		/// <summary>
		/// Выводить свойство в редакторе, даже если оно равно значению по умолчанию.
		/// </summary>
		public bool IsUserProperty {
			get; set;
		}

		/// <summary>
		/// Значение свойства, которое интерпретируется как NULL.
		/// </summary>
		public object UserPropertyNullValue {
			get; set;
		}

		/// <summary>
		/// Уникальный идентификатор объекта.
		/// </summary>
		public Guid UId {
			get {
				return _uid;
			}
		}

		public object DefValue {
			get;
			set;
		}

		public string Manager {
			get;
			set;
		}

		public string ResourceManagerName {
			get {
				return _resourceManagerName;
			}
		}

		public string ResourceItemName {
			get {
				return _resourceItemName;
			}
		}

		#endregion
	}
}
