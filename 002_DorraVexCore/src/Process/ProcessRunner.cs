namespace DorraVex.Core.Process
{
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: ProcessRunner

	/// <summary>
	/// Creates the process of a schema, gives it its execution context and runs it in the user connection; the
	/// process is known to the process engine while it runs.
	/// </summary>
	internal class ProcessRunner : IProcessRunner
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessRunner"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public ProcessRunner(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Creates the process of the schema with its execution context.
		/// </summary>
		/// <param name="schema">Process schema.</param>
		internal Process CreateProcess(BaseProcessSchema schema) {
			Process process = schema.CreateProcess(_userConnection);
			process.InternalContext = new ProcessExecutingContext(_userConnection) { Process = process };
			return process;
		}

		/// <summary>
		/// Returns the schema of the item: an interpreted process schema comes from its metadata, the others from
		/// the item.
		/// </summary>
		/// <param name="schemaManagerItem">Schema manager item.</param>
		internal static BaseProcessSchema GetInstance(IBaseProcessSchemaManagerItem schemaManagerItem) {
			return schemaManagerItem is ProcessSchemaManagerItem processSchemaManagerItem &&
					processSchemaManagerItem.UseInstanceFromMetaData
				? processSchemaManagerItem.Manager.GetInstanceFromMetaData(schemaManagerItem.UId)
				: schemaManagerItem.Instance;
		}

		/// <summary>
		/// Returns the verified schema of the item.
		/// </summary>
		/// <param name="schemaManagerItem">Schema manager item.</param>
		/// <param name="startType">Start type of the process.</param>
		internal BaseProcessSchema GetSchema(IBaseProcessSchemaManagerItem schemaManagerItem, ProcessStartType startType) {
			if (schemaManagerItem is ProcessSchemaManagerItem processSchemaManagerItem &&
					processSchemaManagerItem.UseInstanceFromMetaData) {
				BaseProcessSchema schema = GetInstance(schemaManagerItem);
				schema.Verify(startType);
				return schema;
			}
			schemaManagerItem.Verify(startType);
			return schemaManagerItem.Instance;
		}

		/// <summary>
		/// Runs the process with the start options.
		/// </summary>
		/// <param name="process">Process.</param>
		/// <param name="options">Start options.</param>
		/// <returns>Descriptor of the process.</returns>
		internal ProcessDescriptor Run(Process process, StartProcessOptions options) {
			IProcessEngine processEngine = _userConnection.ProcessEngine;
			processEngine.SetProcess(process);
			try {
				ProcessDescriptor descriptor = process.Run(options);
				// A process that waits gives the values its parameters have so far.
				if (process.ParameterValueReceiver != null && process.Status == ProcessStatus.Running) {
					process.ProvideParameterValues();
					descriptor.ResultParameterValues = process.ParameterValueReceiver.ReceivedValues;
				}
				return descriptor;
			} finally {
				processEngine.RemoveCurrentProcess(process.InstanceUId);
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public Process Run(IBaseProcessSchemaManagerItem schemaManagerItem, StartSignalOptions startOptions) {
			return RunSync(schemaManagerItem, startOptions);
		}

		/// <inheritdoc />
		public Process RunSync(IBaseProcessSchemaManagerItem schemaManagerItem, StartSignalOptions startOptions) {
			Process process = CreateProcess(GetSchema(schemaManagerItem, ProcessStartType.None));
			Run(process, startOptions);
			return process;
		}

		/// <inheritdoc />
		public void RunSync(ProcessSchema processSchema, Dictionary<string, object> parameterValues) {
			Process process = CreateProcess(processSchema);
			if (process is ProcessComponentSet processComponentSet) {
				processComponentSet.InitializeProcessComponentSetParameters(parameterValues);
			} else if (parameterValues != null) {
				foreach (KeyValuePair<string, object> parameterValue in parameterValues) {
					process.SetPropertyValue(parameterValue.Key, parameterValue.Value);
				}
			}
			Run(process, new StartProcessOptions(false, null));
		}

		#endregion

	}

	#endregion

}
