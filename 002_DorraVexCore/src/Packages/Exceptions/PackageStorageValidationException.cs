/*
 * A serializable InvalidObjectStateException for package storage validation that carries a
 * settable ValidationMessages collection, which stays null unless the code throwing it assigns
 * one.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Packages.Exceptions
{
	#region Class: PackageStorageValidationException

	[Serializable]
	public class PackageStorageValidationException : InvalidObjectStateException
	{
		#region Constructors: Public

		public PackageStorageValidationException()
		{ }

		public PackageStorageValidationException(string message)
			: base(message)
		{ }

		#endregion

		#region Properties: Public

		public IEnumerable<ItemValidationMessage> ValidationMessages { get; set; }

		#endregion

	}

	#endregion
}
