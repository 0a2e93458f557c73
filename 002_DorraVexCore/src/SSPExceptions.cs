/*
 * Defines a small exception hierarchy: one base type derived from LicException and two subtypes of
 * it, so callers can catch them all together or each alone. Each type offers the same
 * constructors, including a serialization constructor and one that fills a message template with
 * an object name.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Runtime.Serialization;

#endregion

namespace DorraVex.Core {
	#region Class: SSPLicException

	[Serializable]
	public class SSPLicException : LicException
	{
		#region Constructors: Protected

		/// <summary>
		/// Used when a serialized instance is rebuilt; it only passes the stored state on to
		/// LicException.
		/// </summary>
		protected SSPLicException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		#region Constructors: Public

		public SSPLicException() { }
		public SSPLicException(string message) : base(message) { }
		public SSPLicException(string message, Exception innerException) : base(message, innerException) { }
		
		/// <summary>
		/// The message is a composite format string read with the current culture, so "Schema {0}
		/// is over the limit" with "Orders" gives "Schema Orders is over the limit". A malformed
		/// template makes string.Format throw before the exception is created.
		/// </summary>
		public SSPLicException(string message, string objectName)
			: base(string.Format(CultureInfo.CurrentCulture, message, objectName)) { }

		#endregion
	}

	#endregion

	#region Class: SSPSchemaCountLicException

	[Serializable]
	public class SSPSchemaCountLicException : SSPLicException
	{
		#region Constructors: Protected

		protected SSPSchemaCountLicException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		#region Constructors: Public

		public SSPSchemaCountLicException() { }
		public SSPSchemaCountLicException(string message) : base(message) { }
		public SSPSchemaCountLicException(string message, Exception innerException) : base(message, innerException) { }
		
		/// <summary>
		/// Formats here and then calls the single-string base constructor, so the text is formatted
		/// only once.
		/// </summary>
		public SSPSchemaCountLicException(string message, string objectName)
			: base(string.Format(CultureInfo.CurrentCulture, message, objectName)) { }

		#endregion
	}

	#endregion

	#region Class: SSPAdministratedSchemaCountLicException

	[Serializable]
	public class SSPAdministratedSchemaCountLicException : SSPLicException
	{
		#region Constructors: Protected

		protected SSPAdministratedSchemaCountLicException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		#region Constructors: Public

		public SSPAdministratedSchemaCountLicException() { }
		public SSPAdministratedSchemaCountLicException(string message) : base(message) { }
		public SSPAdministratedSchemaCountLicException(string message, Exception innerException) : base(message, innerException) { }
		
		public SSPAdministratedSchemaCountLicException(string message, string objectName)
			: base(string.Format(CultureInfo.CurrentCulture, message, objectName)) { }

		#endregion
	}

	#endregion
	
}
