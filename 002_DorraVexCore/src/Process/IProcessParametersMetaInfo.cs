/*
 * Exposes schema parameters both as a property and through ForceGetParameters.
 */
namespace DorraVex.Core.Process
{
	public interface IProcessParametersMetaInfo
	{
		ProcessSchemaParameterCollection Parameters { get; }

		ProcessSchemaParameterCollection ForceGetParameters();
	}
}
