/*
 * Shared helpers for process execution. They provide lazily created process loggers, JSON settings
 * that embed type names, a duration metric tagged with names taken from a process activity and its
 * owners, and checks on whether a process schema may run on the flow engine. Other helpers run
 * work inside a distributed lock when synchronization is enabled, rebuild a process from a data
 * store entry, build performance log codes and convert parameter values between string and
 * LocalizableString. The loggers and the two version fields are static state shared by all
 * callers.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;
	using DorraVex.Core.DI;
	using DorraVex.Core.Factories;
	using DorraVex.Core.JsonConverters;
	using DorraVex.Core.Store;
	using DorraVex.Monitoring;
	using global::Common.Logging;
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;

	internal static partial class CommonProcessUtilities
	{
		private static readonly object _logLocker = new object();
		private static readonly object _logDesignLocker = new object();
		private static readonly Version _flowEngineCreatedInAppVersion = new Version("0.0.0.0");
		private static readonly Version _trunkAppVersion = new Version("0.0.0.0");
		private static ILog _processLog;
		private static ILog _processDesignLog;


		/// <summary>
		/// TypeNameHandling.All writes the type name of each object into the JSON so that
		/// deserialization can recreate concrete types; assembly names are written in short form,
		/// without version.
		/// </summary>
		public static JsonSerializerSettings JsonSerializerSettings { get; } = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.All,
			TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
		};

		/// <summary>
		/// The unlocked read returns an existing logger at once; the null-coalescing assignment
		/// inside the lock stops concurrent first calls from creating it twice. The setter replaces
		/// the logger under the same lock.
		/// </summary>
		public static ILog ProcessLog
		{
			get
			{
				if (_processLog != null)
				{
					return _processLog;
				}

				lock (_logLocker)
				{
					_processLog = _processLog ?? LogManager.GetLogger("Process");
				}

				return _processLog;
			}

			set
			{
				lock (_logLocker)
				{
					_processLog = value;
				}
			}
		}

		/// <summary>
		/// Uses the same lazy scheme as ProcessLog, with its own lock and logger name.
		/// </summary>
		public static ILog ProcessDesignLog
		{
			get
			{
				if (_processDesignLog != null)
				{
					return _processDesignLog;
				}

				lock (_logDesignLocker)
				{
					_processDesignLog = _processDesignLog ?? LogManager.GetLogger("ProcessDesignLog");
				}

				return _processDesignLog;
			}

			set
			{
				lock (_logDesignLocker)
				{
					_processDesignLog = value;
				}
			}
		}

		/// <summary>
		/// Timing metric for one operation of a process element: the duration is its only field
		/// value, and the element, schema and user names become tags.
		/// </summary>
		private class ProcessElementTimeMetric : IMetric
		{
			private readonly double _duration;
			private readonly string _operationName;

			public string Name { get; } = "ProcessElementTimeMetric";

			private ProcessElementTimeMetric(double duration, string operationName)
			{
				_duration = duration;
				_operationName = operationName;
			}

			private string ElementName { get; set; }

			private string OwnerSchemaName { get; set; }

			private string SchemaName { get; set; }

			private bool IsBackground { get; set; }

			private string UserName { get; set; }

			private string RootOwnerSchemaName { get; set; }

			public static ProcessElementTimeMetric FromProcessActivity(double duration, string operationName, ProcessActivity processActivity)
			{
				bool isBackground = processActivity.UserConnection is BackgroundUserConnection;
				var result = new ProcessElementTimeMetric(duration, operationName)
				{
					ElementName = processActivity.Name,
					OwnerSchemaName = GetSafeSchemaName(processActivity.Owner),
					SchemaName = GetSafeSchemaName(processActivity),
					UserName = GetSafeUserName(processActivity.UserConnection),
					IsBackground = isBackground
				};

				// The root owner tag is set only when the top parent process differs from the
				// direct owner; with no owner, both sides are null and the tag is left out.
				Process ultimateOwner = processActivity.Owner?.GetParentProcess();
				if (ultimateOwner != processActivity.Owner)
				{
					result.RootOwnerSchemaName = GetSafeSchemaName(ultimateOwner);
				}

				return result;
			}

			public IDictionary<string, object> GetFieldValues()
			{
				return new Dictionary<string, object>
				{
					{ "value", _duration  }
				};
			}

			public IDictionary<string, object> GetTags()
			{
				// The operation and background flag are always present; the other tags are added
				// only when their text is not null or whitespace, so an activity with no owner
				// gets no owner tag.
				var tags = new Dictionary<string, object>
				{
					["operation"] = _operationName,
					["isBackground"] = IsBackground,
				};

				void AddTagIfNotEmpty(string name, string value)
				{
					if (value.IsNotNullOrWhiteSpace())
					{
						tags.Add(name, value);
					}
				}

				AddTagIfNotEmpty("owner", OwnerSchemaName);
				AddTagIfNotEmpty("element", ElementName);
				AddTagIfNotEmpty("schema", SchemaName);
				AddTagIfNotEmpty("rootOwner", RootOwnerSchemaName);
				AddTagIfNotEmpty("user", UserName);

				return tags;
			}
		}

		public static string FlowEngineCreatedInAppVersion => _flowEngineCreatedInAppVersion.ToString(4);

		public static string TrunkAppVersion => _trunkAppVersion.ToString(4);

		/// <summary>
		/// Any exception while reading the current user is swallowed and gives null, so building a
		/// metric does not fail because of the user.
		/// </summary>
		private static string GetSafeUserName(UserConnection userConnection)
		{
			try
			{
				return userConnection?.CurrentUser?.Name;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// For a process, only a ProcessComponentSet reports its schema name; any other activity
		/// with an owner that is not a ProcessComponentSet reports the name of its runtime type's
		/// base class. In every other case, or when those names are null, the runtime type name is
		/// used, so a plain process that is not a component set reports its own class name.
		/// </summary>
		private static string GetSafeSchemaName(ProcessActivity processActivity)
		{
			if (processActivity == null)
			{
				return null;
			}

			string schemaName = null;
			if (processActivity is Process)
			{
				if (processActivity is ProcessComponentSet)
				{
					schemaName = processActivity.Schema?.Name;
				}
			}
			else
			{
				//the following is correct as all remaining process activities are derived from Schema-activity couple classes
				bool hasNonComponentSetOwner = processActivity.Owner != null && !(processActivity.Owner is ProcessComponentSet);
				if (hasNonComponentSetOwner)
				{
					schemaName = processActivity.GetType().BaseType?.Name;
				}
			}

			return schemaName ?? processActivity.GetType().Name;
		}

		/// <summary>
		/// Looks for a non-public instance field with this name, starting at the runtime type and
		/// moving to base types, and sets the first match; if no type in the walk declares the
		/// field, nothing is set and no error is raised.
		/// </summary>
		internal static void SetPrivateFieldValue(string fieldName, object source, object value)
		{
			Type type = source.GetType();
			while (type.BaseType != typeof(object))
			{
				FieldInfo fieldInfo = type.GetField(fieldName,
				                                    BindingFlags.NonPublic | BindingFlags.Instance);
				if (fieldInfo != null)
				{
					fieldInfo.SetValue(source, value);
					return;
				}
				type = type.BaseType;
			}
		}

		/// <summary>
		/// Builds codes such as "Approve:ApproveSchema:Task1" from the owner, schema and element
		/// names. The owner name is dropped for embedded processes, and the schema name is dropped
		/// when it equals the owner name ignoring case, giving "Approve:Task1". The result is empty
		/// when performance logging is off or there is no item.
		/// </summary>
		internal static string GetPerformanceLogCode(ProcessFlowElement executingItem)
		{
			if (!PerformanceLogger.IsEnabled || executingItem == null)
			{
				return string.Empty;
			}

			StringBuilder stringBuilder = new StringBuilder();
			try
			{
				Process processOwner = executingItem.Owner;
				if (processOwner != null)
				{
					Schema processSchema = processOwner.Schema;

					if (processOwner.IsEmbedded == false)
					{
						stringBuilder.Append($"{processOwner.Name}:");
					}

					if (processSchema != null
						&& !string.Equals(processSchema.Name, processOwner.Name,
										  StringComparison.OrdinalIgnoreCase))
					{
						stringBuilder.Append($"{processSchema.Name}:");
					}
				}
				stringBuilder.Append($"{executingItem.Name}");
			}
			catch (Exception e)
			{
				// The error is logged and the marker is appended after whatever parts were already
				// built, so a code is still returned.
				ProcessLog.Error(e);
				stringBuilder.Append("CodeObtainingError");
			}
			return stringBuilder.ToString();
		}

		internal static string GetNameOrCaption(this ISchemaManagerItem source)
		{
			// When the caption converts to a null or empty string, the name is used instead.
			string result = (string)source.Caption;
			if (result.IsNullOrEmpty())
			{
				result= source.Name;
			}

			return result;
		}

		internal static string GetNameOrCaption(this BaseProcessSchema source)
		{
			if (source == null)
			{
				return string.Empty;
			}
			string result = (string) source.Caption;
			if (result.IsNullOrEmpty())
			{
				result = source.Name;
			}

			return result;
		}

		/// <summary>
		/// An unparsable version is never supported, and one equal to the trunk version always is;
		/// any other version is supported only when it is not lower than the flow engine's creation
		/// version.
		/// </summary>
		internal static bool GetIsVersionSupportedByFlowEngine(string versionToCheck)
		{
			if (!Version.TryParse(versionToCheck, out Version createdInVersion))
			{
				return false;
			}
			if (createdInVersion == _trunkAppVersion)
			{
				return true;
			}
			return createdInVersion >= _flowEngineCreatedInAppVersion;
		}

		internal static bool GetCanUseFlowEngine(this ProcessSchema source)
		{
			bool result = !source.UseForceCompile && source.IsInterpretable
			               && GetIsVersionSupportedByFlowEngine(source.CreatedInVersion);
			return result;
		}

		/// <summary>
		/// Uses the metadata extra properties when they settle the answer; otherwise it loads the
		/// full schema from the manager's metadata and checks that instance.
		/// </summary>
		internal static bool GetCanUseFlowEngine(this ISchemaManagerItem<ProcessSchema> source)
		{
			if (!source.TryGetCanUseFlowEngine(out bool result))
			{
				result = ((SchemaManager<ProcessSchema>)source.Manager).GetInstanceFromMetaData(source.UId).GetCanUseFlowEngine();
			}

			return result;
		}

		/// <summary>
		/// Returns false only when CreatedInVersion is missing, since the extra properties then
		/// cannot decide; every other path returns true with the answer in the out value. Force
		/// compile and an unsupported version both give false; otherwise the answer is the
		/// interpretable flag.
		/// </summary>
		internal static bool TryGetCanUseFlowEngine(this ISchemaManagerItem<ProcessSchema> source,
			out bool canUseFlowEngine)
		{
			ExtraPropertyCollection extraProperties = source.ExtraProperties;
			bool useForceCompile = extraProperties.SafeGetExtraPropertyValue(
					ProcessSchema.UseForceCompileExtraPropertyName, false);
			if (useForceCompile)
			{
				canUseFlowEngine = false;
				return true;
			}

			string createdInVersion = extraProperties.SafeGetExtraPropertyValue("CreatedInVersion", string.Empty);
			if (createdInVersion.IsNullOrEmpty())
			{
				canUseFlowEngine = false;
				return false;
			}
			bool isVersionSupported = GetIsVersionSupportedByFlowEngine(createdInVersion);
			if (!isVersionSupported)
			{
				canUseFlowEngine = false;
				return true;
			}
			bool isInterpretable = extraProperties.SafeGetExtraPropertyValue(
					ProcessSchema.IsInterpretableExtraPropertyName, false);
			canUseFlowEngine = isInterpretable;
			return true;
		}

		internal static IBaseProcessSchemaManagerItem GetBaseProcessSchemaItem(
				this UserConnection source, string managerName, Guid schemaId)
		{
			// The direct cast throws if the manager is not a base process schema manager, whereas
			// FindBaseProcessSchemaManager returns null in that case.
			var manager = (IBaseProcessSchemaManager)source.GetSchemaManager(managerName);
			IBaseProcessSchemaManagerItem schemaItem = manager.GetItemById(schemaId);
			return schemaItem;
		}

		internal static IBaseProcessSchemaManager FindBaseProcessSchemaManager(
				this UserConnection source, string managerName)
		{
			ISchemaManager manager = source.GetSchemaManager(managerName);
			var baseProcessSchemaManager = manager as IBaseProcessSchemaManager;
			return baseProcessSchemaManager;
		}

		internal static byte[] GetPropertiesData(ProcessFlowElement processItem)
		{
			using (var stream = new MemoryStream())
			{
				var streamWriter = new StreamWriter(stream);
				using (var writer = new JsonDataWriter(new JsonDataWriterSettings { WriteDefValues = false }, streamWriter))
				{
					processItem.WritePropertiesData(writer);
				}

				return StreamUtilities.ReadAllBytes(stream);
			}
		}

		/// <exception cref="TryDistributedLockException">Try lock process returned <see langword="false"/>.</exception>
		internal static T ExecuteWithinLock<T>(
			Func<T> actionToRun, string processLockKey, TimeSpan? lockTimeout = null)
		{
			// With process synchronization off, the action runs without any lock.
			if (!GlobalAppSettings.FeatureUseProcessSynchronization)
			{
				return actionToRun();
			}
			// With no timeout given, the call waits indefinitely. A null from TryLock means the
			// lock was not obtained and leads to TryDistributedLockException; an obtained lock is
			// released when the using block exits, after the action returns or throws.
			var actualLockTimeout = lockTimeout ?? DistributedLock.WaitIndefinitely;
			using (IDisposable obtainedLock = DistributedLock.Instance.TryLock(processLockKey, actualLockTimeout))
			{
				if (obtainedLock != null)
				{
					return actionToRun();
				}

				throw new TryDistributedLockException(processLockKey);
			}
		}

		internal static void ObsoleteSetExecutedByService(this Process source)
		{
			if (!GlobalAppSettings.FeatureAllowInterruptProcessExecution)
			{
				return;
			}
			source.IsProcessExecutedByService = true;
		}

		/// <summary>
		/// With the interrupt feature on, returns true for a process not yet marked as executed by
		/// service; for a marked process it marks every owner up the chain and returns false.
		/// Non-process activities, or a disabled feature, give false.
		/// </summary>
		internal static bool ObsoleteCheckExecutedByService(this ProcessActivity source)
		{
			if (!GlobalAppSettings.FeatureAllowInterruptProcessExecution)
			{
				return false;
			}
			if (!source.IsProcess)
			{
				return false;
			}
			if (!((Process)source).IsProcessExecutedByService)
			{
				return true;
			}
			Process ownerProcess = source.Owner;
			while (ownerProcess != null)
			{
				ownerProcess.IsProcessExecutedByService = true;
				ownerProcess = ownerProcess.Owner;
			}
			return false;
		}

		internal static bool GetShouldPublishElementMetric(this ProcessActivity source)
		{
			// Publishing is enabled by the wildcard "*"; by "*:EmbeddedProcess" when the owner, or
			// the activity itself if it has no owner, is an embedded process; or by listing the
			// element's schema name.
			ICollection<string> metricEnabledElements = GlobalAppSettings.MetricEnabledProcessElements;
			string elementSchemaName = GetSafeSchemaName(source);
			var ownerIsEmbedded = (source.Owner ?? source) is EmbeddedProcess;
			return metricEnabledElements.Contains(ownerIsEmbedded ? "*:EmbeddedProcess" : "*")
				   || metricEnabledElements.Contains(elementSchemaName);
		}

		internal static void ExecuteAndPublishDurationMetric(this ProcessActivity source, Action action,
			string operationName)
		{
			// The metric is published in the finally block, so a failed action still reports its
			// elapsed milliseconds before the exception propagates.
			var sw = Stopwatch.StartNew();
			try
			{
				action.Invoke();
			}
			finally
			{
				sw.Stop();
				source.PublishDurationMetric(sw.ElapsedMilliseconds, operationName);
			}
		}

		internal static void PublishDurationMetric(this ProcessActivity source, double duration, string operationName)
		{
			IMetricReporter reporter = ClassFactory.Get<IMetricReporter>();
			var metric = ProcessElementTimeMetric.FromProcessActivity(duration, operationName, source);
			reporter.Report(metric);
		}

		internal static bool GetCanUseSystemSecurityContext(Process owner)
		{
			return owner.UseSystemSecurityContext;
		}

		internal static IInternalProcessEngine GetInternalProcessEngine(this UserConnection source)
		{
			var processEngine = (IInternalProcessEngine)source.ProcessEngine;
			return processEngine;
		}

		/// <summary>
		/// Gives the text of the localizable string when a string is expected.
		/// </summary>
		private static bool TryGetStringFromLocalizableString<TValue>(object parameterValue, out TValue value)
		{
			if (typeof(TValue) == typeof(string) && parameterValue is LocalizableString localizableString)
			{
				value = (TValue)(object)localizableString.Value;
				return true;
			}
			value = default(TValue);
			return false;
		}

		/// <summary>
		/// Gives the localizable string of the text when a localizable string is expected.
		/// </summary>
		private static bool TryGetLocalizableStringFromString<TValue>(object parameterValue, out TValue value)
		{
			if (typeof(TValue) == typeof(LocalizableString) && parameterValue is string stringValue)
			{
				value = (TValue)(object)new LocalizableString(stringValue);
				return true;
			}
			value = default(TValue);
			return false;
		}

		#region ProcessSchemaStartEvent

		/// <summary>
		/// Only a start event in background mode, with the synchronous startup feature on and in a
		/// process schema that can use the flow engine, gets true.
		/// </summary>
		internal static bool ShouldUseStartBackgroundToken(this BaseProcessSchemaElement source, BaseProcessSchema schema)
		{
			if (!GlobalAppSettings.FeatureUseSynchronousProcessStartup)
			{
				return false;
			}
			if (!(source is ProcessSchemaStartEvent startEvent))
			{
				return false;
			}
			if (!startEvent.UseBackgroundMode)
			{
				return false;
			}
			if (schema is ProcessSchema processSchema)
			{
				bool canUseFlowEngine = processSchema.GetCanUseFlowEngine();
				return canUseFlowEngine;
			}
			return false;
		}

		#endregion

		/// <exception cref="JsonReaderException">
		/// An error occurred while reading data from string.
		/// </exception>
		internal static bool TryGetProcessFromDataStore(UserConnection userConnection,
				IDataStore dataStore, string processUId, out Process process)
		{
			// Returns false when the entry is not a string dictionary or lacks the "HN1" key, and
			// true with process still null when that value is null or empty. Otherwise it creates
			// the process from the schema found by UId and manager name, as an events process for
			// a ProcessBasedSchema, and reads its properties from the JSON.
			process = null;
			if (!(dataStore[processUId] is Dictionary<string, string> data))
			{
				return false;
			}

			if (!data.TryGetValue("HN1", out string paramsJson))
			{
				return false;
			}
			if (paramsJson.IsNullOrEmpty())
			{
				return true;
			}
			using (var jsonReader = new JsonDataReader(new StringReader(paramsJson)))
			{
				var schemaUid = new Guid(data[Process.SchemaUIdPropertyName]);
				string managerName = data[Process.SchemaManagerNamePropertyName];
				// ReSharper disable once JoinDeclarationAndInitializer
				object processSchema;
				processSchema = userConnection.GetSchemaManager(managerName).GetInstanceByUId(schemaUid);
				process = processSchema is ProcessBasedSchema eventsProcessSchema
					? eventsProcessSchema.CreateEventsProcess(userConnection)
					: ((BaseProcessSchema)processSchema).CreateProcess(userConnection);
				jsonReader.Read();
				process.ReadPropertiesData(jsonReader);
			}
			return process != null;
		}

		/// <summary>
		/// String and LocalizableString are first converted into each other; next, a value that is
		/// already a TValue is returned as it is, and anything else, null included, gives defValue.
		/// For example, a LocalizableString passed with TValue string returns its Value.
		/// </summary>
		internal static TValue SafeCastProcessParameterValue<TValue>(object parameterValue, TValue defValue)
		{
			if (TryGetStringFromLocalizableString(parameterValue, out TValue stringValue)
					|| TryGetLocalizableStringFromString(parameterValue, out stringValue))
			{
				return stringValue;
			}
			if (parameterValue is TValue variableValue)
			{
				return variableValue;
			}
			return defValue;
		}
	}
}
