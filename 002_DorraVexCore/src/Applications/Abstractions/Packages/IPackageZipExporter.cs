/*
 * Declares the contract that exports packages into a directory, keeping those the filter predicate
 * accepts.
 */
namespace DorraVex.Core.Applications.Abstractions.Packages
{
	using System;
	using DorraVex.Core.Packages;

	internal interface IPackageZipExporter
	{
		void Export(string directoryPath, Func<ISystemPackage, bool> packageFilter);
	}
}
