namespace DorraVex.Core
{
	using System;
	using System.Security.Cryptography;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: SecureTextDataValueType

	/// <summary>
	/// Text data type with encryption.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class SecureTextDataValueType : TextDataValueType, IDisposable
	{
		#region Fields: Private

		private readonly byte[] _initializationVectorBytes;
		private readonly byte[] _currentKeyBytes;
		private AesCryptoServiceProvider _secureProvider;
		private bool _disposed;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The constructor of <see cref="T:DorraVex.Core.SecureTextDataValueType" /> type.
		/// </summary>
		/// <param name="dataValueTypeManager">Data type manager.</param>
		public SecureTextDataValueType(DataValueTypeManager dataValueTypeManager)
			: base(dataValueTypeManager) {
			UId = new Guid("{3509B9DD-2C90-4540-B82E-8F6AE85D8248}");

			Name = "SecureText";
			Size = 500;
			Caption.SetResourceInfo("DorraVex.Core", "SecureTextDataValueType.Caption", true);
			ManagerProvider managerProvider = dataValueTypeManager.Provider;
			// Construction requires the provider to have an application connection and throws
			// before any settings are read.
			if (managerProvider.AppConnection == null) {
				throw new InvalidObjectStateException(
					string.Format(
						new LocalizableString("DorraVex.Core", "SecureTextDataValueType.Exception.ProviderPropertyIsNull"),
						managerProvider.GetType().Name, "AppConnection"));
			}
			// Key and vector are the ASCII bytes of the settings, so their lengths must match what
			// AES accepts: 16, 24 or 32 bytes for the key and 16 for the vector, or creating a
			// transform throws.
			_initializationVectorBytes = Encoding.ASCII.GetBytes(GlobalAppSettings.InitializationSecurityVector);
			_currentKeyBytes = Encoding.ASCII.GetBytes(GlobalAppSettings.CurrentSecurityKey);
			_secureProvider = new AesCryptoServiceProvider();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Indicates whether the GetValueForXml is used.
		/// </summary>
		public override bool UseConvertForXml => true;

		/// <inheritdoc />
		public override bool IsSecure => true;

		/// <inheritdoc />
		public override bool IsLocalizableText => false;

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Clears resources used by instance.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				// After disposal the provider is null, so saving or loading fails on the lock.
				if (disposing && _secureProvider != null) {
					_secureProvider.Clear();
					_secureProvider = null;
				}
				_disposed = true;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Encrypts a field value used to store it in the database.
		/// </summary>
		/// <param name="userConnection">The <see cref="UserConnection" />.</param>
		/// <param name="value">The value to encrypt.</param>
		/// <returns>The encrypted field value.</returns>
		public override object GetValueForSave(UserConnection userConnection,
				object value) {
			// A non-string value throws InvalidCastException; null and empty are saved as DefValue
			// without encryption.
			var stringValue = (string)value;
			if (StringUtilities.IsNullOrEmpty(stringValue)) {
				return DefValue;
			}
			ICryptoTransform cryptoTransform;
			// Only transform creation on the shared provider is serialized; each call then
			// encrypts with its own transform outside the lock.
			lock (_secureProvider) {
				cryptoTransform = _secureProvider.CreateEncryptor(_currentKeyBytes,
					_initializationVectorBytes);
			}
			return PasswordCryptoProvider.EncryptValue(stringValue, cryptoTransform);
		}

		/// <summary>
		/// Decrypts the database field value.
		/// </summary>
		/// <param name="userConnection">The <see cref="UserConnection" />.</param>
		/// <param name="value">The value used to decrypt.</param>
		/// <returns>The decrypted field value.</returns>
		public override object GetValueForLoad(UserConnection userConnection,
				object value) {
			// DBNull and empty values load as null and are never passed to decryption.
			if (DBNull.Value.Equals(value) || DataTypeUtilities.ValueIsNullOrEmpty(value)) {
				return null;
			}
			ICryptoTransform cryptoTransform;
			lock (_secureProvider) {
				cryptoTransform = _secureProvider.CreateDecryptor(_currentKeyBytes,
					_initializationVectorBytes);
			}
			return PasswordCryptoProvider.DecryptValue(value, cryptoTransform);
		}

		/// <inheritdoc />
		public override string GetColumnDisplayValue(EntitySchemaColumn column, object value) {
			// The display value is always DefValue, so stored content is never shown.
			return DefValue.ToString();
		}

		/// <summary> 
		/// Clears all data for security.
		/// </summary>
		public void Clear() {
			_secureProvider.Clear();
		}

		#region IDisposable Members

		/// <summary>
		/// Clears resources used by instance.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
		#endregion
	}

	#endregion
}
