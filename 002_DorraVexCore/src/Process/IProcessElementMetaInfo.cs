/*
 * Parameter-bearing meta item that also exposes its BPMN element name.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	public interface IProcessElementMetaInfo : IProcessParametersMetaInfo, IMetaItem
	{
		string BpmnElementName { get; }
	}
}
