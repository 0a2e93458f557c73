/*
 * Declares the read-only details for a new application, including a template code.
 */
namespace DorraVex.Core.Applications.Abstractions.Creation
{
	internal interface INewAppInfo
	{
		string Name { get; }
		string Description { get; }
		string Icon { get; }
		string IconBackground { get; }
		string TemplateCode { get; }
	}
}
