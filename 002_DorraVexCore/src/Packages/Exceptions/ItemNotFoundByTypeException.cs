/*
 * Builds a not-found exception naming a missing item and its storage object type; the typed
 * constructors format that text through GetMessage.
 */
namespace DorraVex.Core.Packages.Exceptions {

	using System;
	using DorraVex.Common;

	[Serializable]
	internal class ItemNotFoundByTypeException : ItemNotFoundException {

		public ItemNotFoundByTypeException() {
		}

		public ItemNotFoundByTypeException(string message) : base(message) {
		}

		public ItemNotFoundByTypeException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Chains to the message-only constructor, so type and name survive only inside the message
		/// text.
		/// </summary>
		public ItemNotFoundByTypeException(PackageStorageObjectType type, string name) : this(GetMessage(type, name)) {
		}

		public ItemNotFoundByTypeException(PackageStorageObjectType type, string name, Exception innerException) : this(GetMessage(type, name), innerException) {
		}

		private static string GetMessage(PackageStorageObjectType type, string name) {
			// Name is the first format argument and type the second, so the localized text's
			// placeholders must follow that order.
			return string.Format(new LocalizableString("DorraVex.Core", "Packages.Exceptions.ItemNotFoundByTypeException"), name, type);
		}

	}

}
