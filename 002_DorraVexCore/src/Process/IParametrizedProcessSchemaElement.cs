/*
 * Schema element meta info with parameters, a settable entity schema id and parameter
 * synchronization.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	public interface IParametrizedProcessSchemaElement : IProcessElementMetaInfo, IProcessParametersMetaInfo, IMetaItem
	{
		Guid EntitySchemaUId { get; set; }

		void SynchronizeParameters();
	}
}
