/*
 * Extension helpers that test, add and remove ActionsConfig flag bits; Set and Clear return the
 * new value, which callers must keep.
 */
namespace DorraVex.Core.DB
{
	public static class ActionsConfigUtilities
	{
		public static bool IsSetted(this ActionsConfig source, ActionsConfig actionsConfig) {
	        // True only when every bit of actionsConfig is set, so a zero argument always yields
	        // true.
	        return (source & actionsConfig) == actionsConfig;
		}
		public static ActionsConfig Set(this ActionsConfig source, ActionsConfig actionsConfig) {
			source |= actionsConfig;
			return source;
		}
		public static ActionsConfig Clear(this ActionsConfig source, ActionsConfig actionsConfig) {
			source &= ~actionsConfig;
			return source;
		}
	}
}
