/*
 * Creates script sessions. A replacement delegate, when assigned, takes precedence; otherwise the
 * session is resolved from CoreApiContainer, and a null result raises ItemNotFoundException.
 */
namespace DorraVex.Core.Process {
	using System;
	using DorraVex.Common;
	using DorraVex.Core.DI;

	/// <summary>
	/// Provides script engine.
	/// </summary>
	public static class ScriptEngine
	{
		#region Properties: Internal

		internal static Func<IScriptSession> ReplaceCreateSessionDelegate { get; set; }

		#endregion

		#region Methods: Public

		public static IScriptSession CreateSession() {
			if (ReplaceCreateSessionDelegate != null) {
				// The delegate's result is returned as is and is not checked for null.
				return ReplaceCreateSessionDelegate();
			}
			IScriptSession result = CoreApiContainer.Resolve<IScriptSession>();
			if (result == null) {
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "ScriptEngine.Exception.CannotCreateScriptEngine")));
			}
			return result;
		}

		#endregion
	}
}
