namespace DorraVex.Core.Process.FlowElementValidators
{

	#region Interface: IFlowElementValidator

	/// <summary>
	/// Flow element validator.
	/// </summary>
	internal interface IFlowElementValidator
	{

		#region Properties: Public

		/// <summary>
		/// Process schema error type.
		/// </summary>
		ProcessSchemaError ProcessSchemaError { get;}
		

		#endregion

		#region Methods: Public

		/// <summary>
		/// Validate process schema element.
		/// </summary>
		/// <param name="element">Element.</param>
		/// <returns>True if correct.</returns>
		bool IsCorrect(ProcessSchemaFlowElement element);

		#endregion
	}

	#endregion
}
