/*
 * Defines the exceptions thrown for licensing and application-package checks. LicException derives
 * from ApplicationException and is the base of CompetitiveLicException, PersonalLicCountException
 * and LicVersionException, so one catch of LicException covers those four types. The three
 * validation and operation exceptions derive from Exception directly, so a LicException handler
 * does not catch them. Each of those three builds its Message from a localized template and a
 * value it carries, not from a message string. Every type is serializable and has a protected
 * (SerializationInfo, StreamingContext) constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using DorraVex.Common;
using DorraVex.Core.Configuration;

namespace DorraVex.Core
{
	#region Class: LicException

	/// <summary>
	/// Общее исключение, возникающие при возникновении ошибок, связанных с лицензированием.
	/// </summary>
	[Serializable]
	public class LicException : ApplicationException
	{
		#region Constructors: Protected

		/// <summary>
		/// Deserialization constructor. It restores the message and inner exception through the
		/// base class, and derived types chain to it from their own protected constructors.
		/// </summary>
		protected LicException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public LicException() {
		}

		public LicException(string message)
			: base(message) {
		}

		public LicException(string message, Exception innerException)
			: base(message, innerException) {
		}

		/// <summary>
		/// Fills the {0} placeholder of message with objectName using the current culture. For
		/// example, "Limit reached for {0}" with "Sales" gives "Limit reached for Sales". A message
		/// without {0} is kept unchanged and the name is dropped.
		/// </summary>
		public LicException(string message, string objectName) : base(string.Format(
			System.Globalization.CultureInfo.CurrentCulture, message, objectName)) {
		}

		#endregion
	}

	#endregion

	#region Class: CompetitiveLicException

	/// <summary>
	/// Общее исключение, возникающие при возникновении ошибок, связанных с конкурирующим лицензированием.
	/// </summary>
	[Serializable]
	public class CompetitiveLicException : LicException
	{
		#region Constructors: Protected

		protected CompetitiveLicException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public CompetitiveLicException() {
		}

		public CompetitiveLicException(string message)
			: base(message) {
		}

		public CompetitiveLicException(string message, Exception innerException)
			: base(message, innerException) {
		}

		/// <summary>
		/// Formats the text the same way and passes the result to the LicException(string)
		/// constructor.
		/// </summary>
		public CompetitiveLicException(string message, string objectName) : base(string.Format(
			System.Globalization.CultureInfo.CurrentCulture, message, objectName)) {
		}

		#endregion
	}

	#endregion

	#region Class: PersonalLicCountException

	/// <summary>
	/// Исключение, возникающее при нарушении количественного ограничения на количество пользователей.
	/// </summary>
	[Serializable]
	public class PersonalLicCountException : LicException
	{
		#region Constructors: Protected

		protected PersonalLicCountException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public PersonalLicCountException() {
		}

		public PersonalLicCountException(string message)
			: base(message) {
		}

		public PersonalLicCountException(string message, Exception innerException)
			: base(message, innerException) {
		}

		public PersonalLicCountException(string message, string objectName) : base(string.Format(
			System.Globalization.CultureInfo.CurrentCulture, message, objectName)) {
		}

		#endregion
	}

	#endregion

	#region Class: LicVersionException

	/// <summary>
	/// Исключение, возникающее в ходе работы алгоритма автоматического обновления версий  программы.
	/// </summary>
	[Serializable]
	public class LicVersionException : LicException
	{
		#region Constructors: Protected

		/// <summary>
		/// This type has no (message, objectName) overload, so callers must fill any placeholder
		/// before passing the message in.
		/// </summary>
		protected LicVersionException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public LicVersionException() {
		}

		public LicVersionException(string message)
			: base(message) {
		}

		public LicVersionException(string message, Exception innerException)
			: base(message, innerException) {
		}

		#endregion
	}

	#endregion

	#region Class: SysPackageValidationException

	/// <summary>
	/// Исключение, возникающее при валидации пакета приложения.
	/// </summary>
	[Serializable]
	public class SysPackageValidationException : Exception
	{
		#region Constructors: Protected

		protected SysPackageValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public SysPackageValidationException() {
		}

		public SysPackageValidationException(string message)
			: base(message) {
		}

		public SysPackageValidationException(string message, Exception innerException)
			: base(message, innerException) {
		}

		/// <summary>
		/// Sets only the package; the Message override below reads the package's name.
		/// </summary>
		public SysPackageValidationException(SysLicPackage sysLicPackage) {
			SysLicPackage = sysLicPackage;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Ignores any string given to the message constructors. The text is always the localized
		/// template with {0} replaced by the package name. Only the SysLicPackage constructor sets
		/// the property this getter reads.
		/// </summary>
		public override string Message => string.Format(new LocalizableString("DorraVex.Core",
			"Lic.SysSolution.Exception.Validation"), SysLicPackage.Name);

		public SysLicPackage SysLicPackage { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// LinkDemand limits callers to those granted serialization-formatter permission. After the
		/// null check, the base class writes the standard exception fields.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Rejects a null info up front, so the failure is an ArgumentNullException naming the
			// parameter and not an error raised inside the base call.
			if (info is null) {
				throw new ArgumentNullException("info");
			}
			base.GetObjectData(info, context);
		}

		#endregion
	}

	#endregion

	#region Class: LicPersonalValidationException

	/// <summary>
	/// Исключение, возникающее при валидации лицензии.
	/// </summary>
	[Serializable]
	public class LicPersonalValidationException : Exception
	{
		#region Constructors: Protected

		protected LicPersonalValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public LicPersonalValidationException() {
		}

		public LicPersonalValidationException(string message)
			: base(message) {
		}

		public LicPersonalValidationException(string message, Exception innerException)
			: base(message, innerException) {
		}

		/// <summary>
		/// Works like the package constructor: only Lic is set, and Message formats
		/// Lic.SysPackageName into the personal-validation template.
		/// </summary>
		public LicPersonalValidationException(SysLic lic) {
			Lic = lic;
		}

		#endregion

		#region Properties: Public

		public override string Message => string.Format(new LocalizableString("DorraVex.Core",
			"Lic.Exception.PersonalValidation"), Lic.SysPackageName);

		public SysLic Lic { get; }

		#endregion

		#region Methods: Public

		[SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			if (info is null) {
				throw new ArgumentNullException("info");
			}
			base.GetObjectData(info, context);
		}

		#endregion
	}

	#endregion

	#region Class: SysPackageOperationAllowedException

	/// <summary>
	/// Исключение, возникающее при проверке операций над пакетом приложения.
	/// </summary>
	[Serializable]
	public class SysPackageOperationAllowedException : Exception
	{
		#region Constructors: Protected

		protected SysPackageOperationAllowedException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public SysPackageOperationAllowedException() {
		}

		public SysPackageOperationAllowedException(string message)
			: base(message) {
		}

		public SysPackageOperationAllowedException(string message, Exception innerException)
			: base(message, innerException) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// The template's {0} receives the operation name. If the property was never assigned,
		/// string.Format inserts an empty string for the null argument.
		/// </summary>
		public override string Message => string.Format(new LocalizableString("DorraVex.Core",
			"Lic.SysSolution.Exception.OperationAllowed"), SysPackageOperationName);

		/// <summary>
		/// Publicly settable, so the name can be assigned after construction, for example in an
		/// object initializer. It must be set before Message is read.
		/// </summary>
		public string SysPackageOperationName { get; set; }

		#endregion

	}

	#endregion
}
