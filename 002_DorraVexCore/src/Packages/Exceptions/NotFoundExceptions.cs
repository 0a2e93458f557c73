/*
 * Two serializable exceptions report package loading failures: a bad descriptor at a file-system
 * path and a broken package dependency. Each has the standard constructors plus one that wraps an
 * inner exception into a localized message.
 */
namespace DorraVex.Core.Packages.Exceptions {
	using System;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using DorraVex.Core.Packages;

	[Serializable]
	public class InvalidDescriptorInFileSystemException : ApplicationException {
		protected InvalidDescriptorInFileSystemException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
		public InvalidDescriptorInFileSystemException() {
		}
		public InvalidDescriptorInFileSystemException(String message) : base(message) {
		}
		public InvalidDescriptorInFileSystemException(String message, Exception innerException) : base(message, innerException) {
		}
		/// <summary>
		/// innerException must not be null, since its Message is read while the base message is
		/// built; that text comes first in the format and the path second.
		/// </summary>
		public InvalidDescriptorInFileSystemException(Exception innerException, string path)
			: base(string.Format(new LocalizableString("DorraVex.Core", "Packages.Exceptions.InvalidDescriptorInFileSystemException"), innerException.Message, path), innerException) {
			this.Path = path;
		}
		/// <summary>
		/// Set by the wrapping constructor; the other constructors leave it null.
		/// </summary>
		public string Path {
			get;
			set;
		}
	}

	[Serializable]
	public class InvalidPackageDependencyException : ApplicationException {
		protected InvalidPackageDependencyException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
		public InvalidPackageDependencyException() {
		}
		public InvalidPackageDependencyException(String message) : base(message) {
		}
		public InvalidPackageDependencyException(String message, Exception innerException) : base(message, innerException) {
		}
		/// <summary>
		/// Package name comes first and the inner message second, the reverse of the descriptor
		/// exception; the name is kept only in the text.
		/// </summary>
		public InvalidPackageDependencyException(Exception innerException, string packageName)
			: base(string.Format(new LocalizableString("DorraVex.Core", "Packages.Exceptions.InvalidPackageDependencyException"), packageName, innerException.Message), innerException) {
		}
	}
}
