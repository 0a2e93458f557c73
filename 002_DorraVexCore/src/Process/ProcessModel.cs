namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.File.Abstractions;

	/// <summary>
	/// Typed access to process values by dotted path. "Name" addresses a schema parameter, and
	/// "Element.Rest" addresses an element parameter or a property of the element. When the flow
	/// engine cannot be used, or nothing is found, the path is resolved by reflection on the
	/// process itself.
	/// </summary>
	public class ProcessModel : IProcessModel
	{

		#region Constants: Private

		private const string PropertyDelimiter = ".";
		private const int SecondItemIndex = 1;

		#endregion

		#region Fields: Private

		private readonly Process _process;
		private readonly bool _canUseFlowEngine;
		private readonly Dictionary<string, Func<ProcessExecutingContext, bool>> _scriptTaskMethods =
			new Dictionary<string, Func<ProcessExecutingContext, bool>>();
		private readonly Dictionary<string, Action<Entity>> _afterActivitySaveMethods =
			new Dictionary<string, Action<Entity>>();

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Инициализирует экземпляр класса - динамического представления бизнес-процесса.
		/// </summary>
		/// <param name="process">Экземпляр схемы бизнес-процесса.</param>
		protected ProcessModel(Process process) {
			ValidateUtilities.CheckArgumentNull(process, nameof(process));
			// Decided once at construction. Later changes to the schema's flow engine setting do
			// not affect this instance.
			_canUseFlowEngine = ProcessSchemaManager.GetCanUseFlowEngine(process.UserConnection, process.ProcessSchema);
			_process = process;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Возвращает экземпляр класса, представляющего подключение к базе данных.
		/// </summary>
		protected UserConnection UserConnection {
			get { return _process.UserConnection; }
		}

		#endregion

		#region Methods: Private

		private static FoundParameterData FindSchemaParameter(ProcessSchema processSchema, string firstPropertyName) {
			return new FoundParameterData(processSchema.ForceGetParameters().FindByName(firstPropertyName));
		}

		private static FoundParameterData FindSchemaElementParameter(ProcessSchema processSchema, string firstPropertyName,
				string secondPropertyName) {
			// When no element has this name, the result has a null element and a null parameter.
			ProcessSchemaFlowElement schemaElement = processSchema.FlowElements.FindByName(firstPropertyName);
			var result = new FoundParameterData(schemaElement);
			var element = schemaElement as IParametrizedProcessSchemaElement;
			if (element == null) {
				return result;
			}
			ProcessSchemaParameter parameter = element.ForceGetParameters().FindByName(secondPropertyName);
			result.Parameter = parameter;
			return result;
		}

		private static FoundParameterData FindParameterData(ProcessSchema processSchema, string[] propertyNames) {
			string firstPropertyName = propertyNames[0];
			if (propertyNames.Length == 1) {
				return FindSchemaParameter(processSchema, firstPropertyName);
			}
			// Only the first two segments are used for the parameter lookup. For example,
			// "Task1.Param.Sub" looks up the parameter "Param" on "Task1".
			string secondPropertyName = propertyNames[SecondItemIndex];
			return FindSchemaElementParameter(processSchema, firstPropertyName, secondPropertyName);
		}

		/// <summary>
		/// Drops the element name. For example, "Task1.Owner.Name" becomes "Owner.Name".
		/// </summary>
		private static string JoinPropertyNames(string[] propertyNames) {
			int count = propertyNames.Length - 1;
			return string.Join(PropertyDelimiter, propertyNames, SecondItemIndex, count);
		}

		private T GetParameterValue<T>(FoundParameterData result) {
			// Process-level parameters are addressed with Guid.Empty as the element id.
			Guid id = result.SchemaElement?.UId ?? Guid.Empty;
			return (T)_process.ParameterValueProvider.GetParameterValue(result.Parameter, id);
		}

		private void SetParameterValue<T>(FoundParameterData result, T value) {
			Guid id = result.SchemaElement?.UId ?? Guid.Empty;
			_process.InstanceParameterStore.SetParameterValue(result.Parameter, id, value);
		}

		private ProcessFlowElement GetProcessElement(ProcessSchemaFlowElement schemaElement) {
			string elementName = schemaElement.Name;
			// Falls back to forcing the element into existence when the process does not hold it
			// yet.
			return _process.FindFlowElementByName(elementName) ?? _process.ForceGetProcessFlowElement(elementName);
		}

		/// <summary>
		/// Returns false only when neither a parameter nor an element matches. Then Set falls back
		/// to reflection on the process.
		/// </summary>
		private bool TrySetValue<T>(ProcessSchema processSchema, string propertyPath, T value) {
			string[] propertyNames = propertyPath.Split(PropertyDelimiter[0]);
			FoundParameterData result = FindParameterData(processSchema, propertyNames);
			if (result.Parameter != null) {
				SetParameterValue(result, value);
				return true;
			}
			if (result.SchemaElement == null) {
				return false;
			}
			ProcessFlowElement processElement = GetProcessElement(result.SchemaElement);
			string fullPropertyName = JoinPropertyNames(propertyNames);
			ReflectionUtilities.SetPropertyValue(processElement, fullPropertyName, value);
			return true;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Сохраняет указанный метод в коллекции методов скриптовых задач бизнес-процессов.
		/// </summary>
		/// <param name="methodName">Имя метода.</param>
		/// <param name="method">Метод для сохранения.</param>
		protected void AddScriptTaskMethod(string methodName, Func<ProcessExecutingContext, bool> method) {
			// Registering a name again replaces the earlier method.
			_scriptTaskMethods[methodName] = method;
		}

		/// <summary>
		/// Сохраняет указанный метод в коллекции методов после обработки сущности.
		/// </summary>
		/// <param name="methodName">Имя метода.</param>
		/// <param name="method">Метод для сохранения.</param>
		protected void AddScriptTaskMethod(string methodName, Action<Entity> method) {
			_afterActivitySaveMethods[methodName] = method;
		}

		/// <summary>
		/// Возвращает значение указанного свойства бизнес-процесса.
		/// </summary>
		/// <typeparam name="T">Тип возвращаемого значения.</typeparam>
		/// <param name="propertyPath">Имя свойства бизнес-процесса.</param>
		/// <returns>Значение свойства.</returns>
		protected T Get<T>(string propertyPath) {
			ValidateUtilities.CheckArgumentNullOrEmpty(propertyPath, nameof(propertyPath));
			if (_canUseFlowEngine) {
				string[] propertyNames = propertyPath.Split(PropertyDelimiter[0]);
				FoundParameterData result = FindParameterData(_process.ProcessSchema, propertyNames);
				if (result.Parameter != null) {
					return GetParameterValue<T>(result);
				}
				// A one-segment path that is not a parameter ends up here with a null element and
				// falls through to reflection.
				if (result.SchemaElement != null) {
					ProcessFlowElement processElement = GetProcessElement(result.SchemaElement);
					string fullPropertyName = JoinPropertyNames(propertyNames);
					return (T)ReflectionUtilities.GetPropertyValueByPath(processElement, fullPropertyName);
				}
			}
			return (T)ReflectionUtilities.GetPropertyValueByPath(_process, propertyPath);
		}

		/// <summary>
		/// Устанавливает значение указанного свойства бизнес-процесса.
		/// </summary>
		/// <typeparam name="T">Тип возвращаемого значения.</typeparam>
		/// <param name="propertyPath">Имя свойства бизнес-процесса.</param>
		/// <param name="value">Значение для установки.</param>
		protected void Set<T>(string propertyPath, T value)  {
			ValidateUtilities.CheckArgumentNullOrEmpty(propertyPath, nameof(propertyPath));
			if (_canUseFlowEngine && TrySetValue(_process.ProcessSchema, propertyPath, value)) {
				return;
			}
			ReflectionUtilities.SetPropertyValue(_process, propertyPath, value);
		}

		/// <summary>
		/// Создает временный файл.
		/// </summary>
		/// <returns>Возвращает экземпляр класса, представляющего временный файл.</returns>
		protected IFile CreateTempFile()  {
			return _process.CreateTempFile();
		}

		/// <summary>
		/// Возвращает временный файл по указанному идентификатору.
		/// </summary>
		/// <param name="fileId">Идентификатор временного файла.</param>
		/// <returns>Возвращает экземпляр класса, соответствующего указанному идентификатору.</returns>
		protected IFile GetTempFile(Guid fileId) {
			return _process.GetTempFile(fileId);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает метод скриптовой задачи бизнес-процесса по его имени.
		/// </summary>
		/// <param name="methodName">Имя метода скриптовой задачи.</param>
		/// <returns>Метод скриптовой задачи.</returns>
		public Func<ProcessExecutingContext, bool> GetScriptTaskMethod(string methodName) {
			// An unknown name throws KeyNotFoundException.
			return _scriptTaskMethods[methodName];
		}

		/// <summary>
		/// Возвращает метод после обработки сущности по его имени.
		/// </summary>
		/// <param name="methodName">Имя метода.</param>
		/// <returns>Метод для сохранения.</returns>
		public Action<Entity> GetAfterActivitySaveMethod(string methodName) {
			return _afterActivitySaveMethods[methodName];
		}

		#endregion

		#region Nested: Private

		private class FoundParameterData
		{

			#region Constructors: Public

			public FoundParameterData(ProcessSchemaParameter parameter) {
				Parameter = parameter;
			}

			public FoundParameterData(ProcessSchemaFlowElement schemaElement) {
				SchemaElement = schemaElement;
			}

			#endregion

			#region Properties: Public

			public ProcessSchemaFlowElement SchemaElement {
				get;
			}

			public ProcessSchemaParameter Parameter { get; set; }

			#endregion

		}

		#endregion

	}

}
