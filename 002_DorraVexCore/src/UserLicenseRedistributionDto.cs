using System;

namespace DorraVex.Core
{
	using System;

	//Класс для операций перераспределения лицензии пользователя
	public class UserLicenseRedistributionDto
	{
		//Выданныя лицензия
		public Guid LicPackageId { get; set; }

		/// <summary>
		/// Display name of the issued package, kept next to LicPackageId.
		/// </summary>
		public string LicPackageName { get; set; }

		//Кол-во купленных лицензий в выданной лицензии
		public int PaidLicCount { get; set; }

		//Кол-во раздаваемых лицензий в выданной лицензии
		public int DistributedLicCount { get; set; }

		//Признак персональной лицензии выданной лицензии
		public bool LicIsPersonal { get; set; }

		//Новая лицензия 
		public Guid NewLicPackageId { get; set; }

		/// <summary>
		/// Display name of the new package, kept next to NewLicPackageId.
		/// </summary>
		public string NewLicPackageName { get; set; }

		//Кол-во купленных лицензий в новой лицензии
		public int NewPaidLicCount { get; set; }

		//Кол-во раздаваемых лицензий в новой лицензии
		public int NewDistributedLicCount { get; set; }

		//Признак персональной лицензии новой лицензии
		public bool NewLicIsPersonal { get; set; }

		//Идентификатор пользователя
		public Guid UserId { get; set; }
	}
}
