using System;
using DorraVex.Core.Configuration;

namespace DorraVex.Core.CodeGeneration
{

	/// <summary>
	/// Схемный ресурс, используемый при генерации сборки.
	/// </summary>
	/// <typeparam name="TSchema">Тип схемы.</typeparam>
	public class SchemaCodeGeneratorResource<TSchema> where TSchema : Schema
	{

		#region Constructors: Protected

		/// <summary>
		/// Конструктор копирования.
		/// Используется для клонирования свойства.
		/// </summary>
		/// <param name="source">Источник клонирования.</param>
		protected SchemaCodeGeneratorResource(SchemaCodeGeneratorResource<TSchema> source) {
			// The schema is cloned only when it exists, so the copy never shares the schema object
			// with the source; the string properties are shared.
			if (source.Item != null) {
				Item = (TSchema)source.Item.Clone();
			}
			Name = source.Name;
			SchemaId = source.SchemaId;
			ParentName = source.ParentName;
			ParentFullName = source.ParentFullName;
			GenericConstraint = source.GenericConstraint;
			ParentGenericConstraint = source.ParentGenericConstraint;
			GenericTypeParameter = source.GenericTypeParameter;
			IsGeneric = source.IsGeneric;
			IsPartial = source.IsPartial;
			SourceName = source.SourceName;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public SchemaCodeGeneratorResource() {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Схема объекта.
		/// </summary>
		public TSchema Item {
			get;
			set;
		}

		/// <summary>
		/// Имя схемы.
		/// </summary>
		public string Name {
			get;
			set;
		}

		/// <summary>
		/// Имя схемы с добавленным суффиксом Schema.
		/// </summary>
		public string SchemaName {
			get {
				// The class name of the generated schema: Name "Account" gives "AccountSchema".
				return Name + "Schema";
			}
		}

		/// <summary>
		/// Идентификатор схемы.
		/// </summary>
		public Guid SchemaId {
			get;
			set;
		}

		/// <summary>
		/// Название родительской схемы.
		/// </summary>
		public string ParentName {
			get;
			set;
		}

		/// <summary>
		/// Полное название родительской схемы с учетом namespace.
		/// </summary>
		public string ParentFullName {
			get;
			set;
		}

		/// <summary>
		/// Полное название родительской схемы с добавленным суффиксом Schema.
		/// </summary>
		public string ParentSchemaName {
			get {
				return ParentName + "Schema";
			}
		}

		/// <summary>
		/// Полное название родительской схемы с добавленным суффиксом Schema и учетом namespace.
		/// </summary>
		public string ParentSchemaFullName {
			get {
				// Example: ParentFullName "Ns.BaseAccount" gives "Ns.BaseAccount.Schema" is not
				// the case; the suffix is appended directly, giving "Ns.BaseAccountSchema".
				return ParentFullName + "Schema";
			}
		}

		/// <summary>
		/// Ограничения для генерик типа.
		/// </summary>
		public string GenericConstraint {
			get;
			set;
		}

		/// <summary>
		/// Ограничения для родительского генерик типа.
		/// </summary>
		public string ParentGenericConstraint {
			get;
			set;
		}

		/// <summary>
		/// Параметр типа Generic.
		/// </summary>
		public string GenericTypeParameter {
			get;
			set;
		}

		/// <summary>
		/// Является ли данный класс Generic?
		/// </summary>
		public bool IsGeneric {
			get;
			set;
		}

		/// <summary>
		/// Имя класса, в котором определена схема.
		/// </summary>
		public string SourceName {
			get;
			set;
		}

		/// <summary>
		/// Следует ли создовать schema.cs в отдельном файле, либо совместно с пользовательскими функциями.
		/// </summary>
		public bool IsPartial {
			get;
			set;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Проводит глубокое копирование текущего объекта.
		/// </summary>
		/// <returns>Клон текущего объекта.</returns>
		public SchemaCodeGeneratorResource<TSchema> Clone() {
			// Goes through the protected copy constructor, so the clone also receives a clone of
			// Item.
			return new SchemaCodeGeneratorResource<TSchema>(this);
		}

		#endregion
	}
}
