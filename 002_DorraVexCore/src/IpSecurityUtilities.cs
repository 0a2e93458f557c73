namespace DorraVex.Core
{
	using System;
	using System.Net;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using System.Data;

	/// <summary>
	/// Helper class with methods for checking if IP address is allowed. 
	/// </summary>
	public static class IpSecurityUtilities
	{
		/// <summary>
		/// Checks if current user has allowed permissions by IP address.
		/// </summary>
		/// <param name="sysUserConnection">Usually system user connection.</param>
		/// <param name="clientIP">Request initiator IP address.</param>
		/// <param name="clientId">Current user identifier.</param>
		static public void CheckAccessAllowedByIP(UserConnection sysUserConnection, string clientIP, Guid clientId)
		{
			// Blocks on the async check; the check throws instead of returning a result.
			CheckAccessAllowedByIPAsync(sysUserConnection, clientIP, clientId).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Checks if user has allowed permissions by IP address.
		/// </summary>
		/// <param name="userConnection">Contextual user connection.</param>
		/// <param name="clientIP">Request initiator IP address.</param>
		static public void CheckAccessAllowedByIP(UserConnection userConnection, string clientIP)
		{
			CheckAccessAllowedByIPAsync(userConnection, clientIP).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Асинхронно проверяет, есть ли у текущего пользователя разрешения, разрешенные по IP-адресу.
		/// </summary>
		/// <param name="sysUserConnection">Соединение с БД системного пользователя.</param>
		/// <param name="clientIP">IP-адрес инициатора запроса.</param>
		/// <param name="clientId">Идентификатор текущего пользователя.</param>
		/// <returns>Асинхронный результат вычисления.</returns>
		public static async Task CheckAccessAllowedByIPAsync(UserConnection sysUserConnection, string clientIP, Guid clientId)
		{
			if (sysUserConnection == null) {
				throw new ArgumentNullException("sysUserConnection");
			}

			// Users with this operation bypass IP restriction entirely, and no ranges are read.
			if (sysUserConnection.DBSecurityEngine.GetCanExecuteOperation("SuppressIPRestriction", clientId)) {
				return;
			}

			if (await IsIpAddressNotAllowedAsync(sysUserConnection, clientIP, clientId).ConfigureAwait(false)) {
				ThrowNotAllowedIPAddressException();
			}
		}

		/// <summary>
		/// Асинхронно проверяет, есть ли у пользователя разрешения, разрешенные по IP-адресу.
		/// </summary>
		/// <param name="userConnection">Соединение с БД.</param>
		/// <param name="clientIP">IP-адрес инициатора запроса.</param>
		/// <returns>Асинхронный результат вычисления.</returns>
		public static async Task CheckAccessAllowedByIPAsync(UserConnection userConnection, string clientIP)
		{
			if (userConnection == null) {
				throw new ArgumentNullException(nameof(userConnection));
			}

			if (userConnection.DBSecurityEngine.GetCanExecuteOperation("SuppressIPRestriction")) {
				return;
			}

			// The current user's Id is used because no client id is passed.
			if (await IsIpAddressNotAllowedAsync(userConnection, clientIP, userConnection.CurrentUser.Id).ConfigureAwait(false)) {
				ThrowNotAllowedIPAddressException();
			}
		}

		private static async Task<bool> IsIpAddressNotAllowedAsync(UserConnection userConnection, string clientIP, Guid clientId)
		{
			// Selects ranges of every role or unit the user belongs to, per SysAdminUnitInRole.
			Select ipRangeSelect = new Select(userConnection)
				.Column("UserIPRange", "BeginIP")
				.Column("UserIPRange", "EndIP")
				.From("SysAdminUnitIPRange").As("UserIPRange")
				.Where()
				.Exists(
					new Select(userConnection)
						.Column(Column.Const(1))
						.From("SysAdminUnitInRole")
						.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(clientId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("UserIPRange", "SysAdminUnitId"))
				as Select;

			bool isAnyIPRange = false;
			bool isCurrentIPInRange = false;
			// Throws if clientIP is null or is not a valid address.
			var userIPAddressBytes = IPAddress.Parse(clientIP).GetAddressBytes();

			await ipRangeSelect.ExecuteReaderAsync(dataReader => {
				// Rows with unparsable bounds are ignored and do not count as configured ranges.
				if (!IPAddress.TryParse(DBUtilities.GetColumnValue<string>(dataReader, "BeginIP"), out var beginIP) ||
				    !IPAddress.TryParse(DBUtilities.GetColumnValue<string>(dataReader, "EndIP"), out var endIP)) {
					return;
				}

				isAnyIPRange = true;

				var beginBytes = beginIP.GetAddressBytes();
				var endBytes = endIP.GetAddressBytes();
				bool isMatch = beginBytes.Length == userIPAddressBytes.Length && endBytes.Length == userIPAddressBytes.Length;
				bool isAboveBegin = false;
				bool isBelowEnd = false;
				for (int i = 0; isMatch && i < endBytes.Length; i++) {
					if ((!isAboveBegin && userIPAddressBytes[i] < beginBytes[i]) || (!isBelowEnd && userIPAddressBytes[i] > endBytes[i])) {
						isMatch = false;
						break;
					}
					isAboveBegin |= userIPAddressBytes[i] > beginBytes[i];
					isBelowEnd |= userIPAddressBytes[i] < endBytes[i];
				}

				// One matching range is enough to allow access.
				isCurrentIPInRange |= isMatch;
			}).ConfigureAwait(false);

			// With no valid ranges configured, every address is allowed.
			return isAnyIPRange && !isCurrentIPInRange;
		}

		private static void ThrowNotAllowedIPAddressException()
		{
			throw new NotAllowedIPAddressException(new LocalizableString("DorraVex.Web.Common",
				"Login.Information.NotAllowedIPAddress"));
		}
	}
}
