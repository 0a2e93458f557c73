/*
 * Event data that carries one SysLic object to load event handlers.
 */
using System;

namespace DorraVex.Core.Configuration;

public class LicLoadEventArgs : EventArgs
{
	private readonly SysLic _lic;
	
	public LicLoadEventArgs(SysLic lic)
	{
		this._lic = lic;
	}

	public SysLic Lic => this._lic;
}
