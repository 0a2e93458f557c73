/*
 * Serializable snapshot of a license package: the first constructor copies identity, key material,
 * operations and count limits from a SysLicPackage entity, while the parameterless constructor
 * leaves every property at its default.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Core.Configuration;

	/// <summary>
	/// Информация о пакете лицензий
	/// </summary>
	[Serializable()]
	class SysLicPackageInfo
	{
		public SysLicPackageInfo(SysLicPackage sysLicPackage)
		{
			Id = sysLicPackage.Id;
			Name = sysLicPackage.Name;
			UseUserAssociation = sysLicPackage.UseUserAssociation;
			// Count is read as a typed column value, unlike the other fields, which come from the
			// entity's properties.
			Count = sysLicPackage.GetTypedColumnValue<int>("Count");
			Key = sysLicPackage.Key;
			PublicKey = sysLicPackage.PublicKey;
			Operations = sysLicPackage.Operations;
			ServerConditionMaxCount = sysLicPackage.ServerConditionMaxCount;
		}

		public SysLicPackageInfo()
		{
		}

		#region Properties : Public

		public Guid Id
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}
		
		public bool UseUserAssociation
		{
			get;
			set;
		}
		
		public int Count
		{
			get;
			set;
		}

		public string Key
		{
			get;
			set;
		}

		public string PublicKey
		{
			get;
			set;
		}

		public string Operations
		{
			get;
			set;
		}

		public int ServerConditionMaxCount
		{
			get;
			set;
		}

		#endregion
	}
}
