/*
 * Event data that carries one SysLicPackage object to package load event handlers.
 */
using System;

namespace DorraVex.Core.Configuration;

public class SysPackageLoadEventArgs : EventArgs
{
	private readonly SysLicPackage _sysLicPackage;
	
	public SysPackageLoadEventArgs(SysLicPackage sysLicPackage)
	{
		this._sysLicPackage = sysLicPackage;
	}
	
	public SysLicPackage SysLicPackage => this._sysLicPackage;
}
