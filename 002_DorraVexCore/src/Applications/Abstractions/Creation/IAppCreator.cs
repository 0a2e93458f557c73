/*
 * Declares the contract that creates an application from new-app details and returns its Guid.
 */
namespace DorraVex.Core.Applications.Abstractions.Creation
{
	using System;

	internal interface IAppCreator
	{
		Guid Create(INewAppInfo appInfo);
	}
}
