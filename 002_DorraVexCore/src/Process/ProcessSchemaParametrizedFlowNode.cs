namespace DorraVex.Core.Process
{
	using System.Collections.Generic;
	using System.Collections;
	using DorraVex.Common;
	using DorraVex.Core.Factories;
	using Core.DB;
	using System.Security;

	/// <summary>
	/// Класс узла блок-схемы.
	/// </summary>
	/// <seealso cref="DorraVex.Core.Process.ProcessSchemaFlowNode" />
	public class ProcessSchemaParametrizedFlowNode : ProcessSchemaFlowNode {
		#region Fields: Private

		private ProcessSchemaParameterCollection _parameters;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParametrizedFlowNode"/>.
		/// </summary>
		protected ProcessSchemaParametrizedFlowNode() {
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParametrizedFlowNode"/>.
		/// </summary>
		/// <param name="source">
		/// Экземпляр класса <see cref="ProcessSchemaFlowNode"/>,
		/// на основе которого создается создаваемый элемент.
		/// </param>
		protected ProcessSchemaParametrizedFlowNode(ProcessSchemaFlowNode source)
			: base(source) {
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParametrizedFlowNode"/>.
		/// </summary>
		/// <param name="processSchema">
		/// Экземпляр класса <see cref="ProcessSchema"/>, которому принадлежит элемент.
		/// </param>
		protected ProcessSchemaParametrizedFlowNode(ProcessSchema processSchema)
			: base(processSchema) {
		}
		#endregion

		#region Properties: Public

		/// <summary>
		/// Предоставляет доступ к параметрам схемы бизнес-процесса.
		/// </summary>
		public virtual ProcessSchemaParameterCollection Parameters {
			get {
				return _parameters ?? (_parameters = new ProcessSchemaParameterCollection {
					ParentMetaSchema = BaseProcessSchema
				});
			}
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Выполняет инициализацию локализуемых ресурсов схемы элемента.
		/// </summary>
		/// <param name="storage">Хранилище ресурсов.</param>
		/// <param name="resourceManagerName">Имя менеджера ресурсов.</param>
		/// <param name="resourceGroupName">Имя группы ресурсов.</param>
		protected internal override void InitializeLocalizableValues(IResourceStorage storage,
				string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			// Each parameter's resources live under "group.Parameters.name", with empty parts
			// skipped.
			foreach (ProcessSchemaParameter param in Parameters) {
				var allowedNameParts = new string[] { resourceGroupName, "Parameters", param.Name };
				param.InitializeLocalizableValues(storage, resourceManagerName,
					StringUtilities.ConcatIfNotEmpty(allowedNameParts, "."));
			}
		}

		/// <summary>
		/// Выполняет получение локализации схемы элемента.
		/// </summary>
		/// <param name="values">Список ссылок на локализованные значения.</param>
		/// <param name="includeInherited">Включать ли локализованные значения родительской схемы.</param>
		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values,
				bool includeInherited) {
			// The base values come first, then the values of each parameter.
			base.GetLocalizableValues(values, includeInherited);
			foreach (ProcessSchemaParameter param in Parameters) {
				param.GetLocalizableValues(values, includeInherited);
			}
		}

		/// <summary>
		/// Выполняет загрузку локализуемых ресурсов схемы элемента.
		/// </summary>
		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			foreach (ProcessSchemaParameter param in Parameters) {
				param.LoadLocalizableValues();
			}
		}
		#endregion
	}
}
