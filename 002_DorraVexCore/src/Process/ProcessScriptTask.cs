/*
 * Represents a non-interactive flow element whose work is a replaceable delegate, Script, run by
 * InternalExecute. Either Execute overload sets Script before handing control to the base Execute.
 * The plain overload falls back to the base InternalExecute when no delegate is set.
 */
using System;

namespace DorraVex.Core.Process
{
	#region Class: ProcessScriptTask

	/// <summary>
	/// Класс исполняемой задачи.
	/// </summary>
	public class ProcessScriptTask : ProcessFlowElement
	{

		#region Constructors: Public

		public ProcessScriptTask() {
			IsInteractive = false;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Метод исполнения элета.
		/// </summary>
		public Func<ProcessExecutingContext, bool> Script { get; set; }

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override bool InternalExecute(ProcessExecutingContext context) {
			var process = context.Process;
			var userConnection = process.UserConnection;
			var canUseSystemSecurityContext = CommonProcessUtilities.GetCanUseSystemSecurityContext(process);
			// The using block disposes the system security context as soon as the script returns,
			// even if it throws.
			if (canUseSystemSecurityContext) {
				using (userConnection.CreateSystemSecurityContext())
				{
					return Script.Invoke(context);
				}
			}

			return Script.Invoke(context);
		}

		#endregion

		#region Methods: Internal

		/// <inheritdoc />
		internal override bool GetCanRegisterElementData() {
			// Script tasks never register element data.
			return false;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override bool Execute(ProcessExecutingContext context) {
			// A missing script defaults to the base behavior, and that default stays assigned for
			// later calls.
			if (Script == null) {
				Script = base.InternalExecute;
			}
			return base.Execute(context);
		}

		/// <summary>
		/// Выполняет процесс с произвольным методом для выполнения и контекстом.
		/// </summary>
		/// <param name="context">Контекст исполнения процесса.</param>
		/// <param name="internalExecute">Метод исполнения процесса.</param>
		public virtual bool Execute(ProcessExecutingContext context, Func<ProcessExecutingContext, bool> internalExecute) {
			// The supplied delegate replaces Script permanently, so a later plain Execute runs it
			// again.
			Script = internalExecute;
			return base.Execute(context);
		}

		#endregion

	}

	#endregion

}
