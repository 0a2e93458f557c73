/*
 * Marks a flow node as a token; the class adds nothing but making IsToken return true.
 */
namespace DorraVex.Core.Process
{

	#region Class: ProcessSchemaToken

	/// <summary>
	/// Class represents process schema token.
	/// </summary>
	public class ProcessSchemaToken : ProcessSchemaFlowNode
	{
		#region Constructors: Public

		public ProcessSchemaToken() {
		}

		public ProcessSchemaToken(ProcessSchema processSchema) : base(processSchema) {
		}
		#endregion

		#region Properties: Public

		public override bool IsToken {
			get {
				return true;
			}
		}
		#endregion
	}

	#endregion
}
