/*
 * A process schema parameter whose only difference from its base is that IsDynamic returns true.
 */
namespace DorraVex.Core.Process
{
	/// <summary>
	/// Stores meta-information about the dynamic process parameter.
	/// </summary>
	[MetaType("{E1346F4F-6921-4F0F-B87B-A85E1F89A0D4}")]
	public class DynamicProcessSchemaParameter : ProcessSchemaParameter
	{

		#region Constructors: Public

		public DynamicProcessSchemaParameter() {
			
		}

		public DynamicProcessSchemaParameter(DynamicProcessSchemaParameter source)
				: base(source) {
			
		}

		#endregion

		internal override bool IsDynamic => true;

		#region Methods: Public
		
		/// <summary>
		/// Copying goes through the copy constructor, so a clone is also dynamic.
		/// </summary>
		public override object Clone() {
			return new DynamicProcessSchemaParameter(this);
		}

		#endregion

	}
}
