using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DorraVex.Core.SystemSettings.Objects
{
	/// <summary>
	/// Specifies values of administrative unit.
	/// </summary>
	[Serializable]
	internal class SysAdminUnit : ISerializable, ICloneable
	{
		#region Properties: Internal

		/// <summary>
		/// General root administrator unit.
		/// </summary>
		internal static Guid GeneralRootAdminUnitGroupId => new Guid("A29A3BA5-4B0D-DE11-9A51-005056C00008");

		/// <summary>
		/// True only for the general root group id.
		/// </summary>
		internal bool IsDefaultRoot => Id == GeneralRootAdminUnitGroupId;

		internal Guid Id { get; }

		internal UserType ConnectionType { get; }

		internal IEnumerable<Guid> Roles { get; }

		#endregion

		#region Constructors: Private

		/// <summary>
		/// Clone copies the roles into a new array, so later changes to the source's role sequence
		/// do not affect the clone.
		/// </summary>
		private SysAdminUnit(SysAdminUnit item)
		{
			Id = item.Id;
			ConnectionType = item.ConnectionType;
			Roles = item.Roles.ToArray();
		}

		#endregion

		#region Constructors: Protected

		protected SysAdminUnit(SerializationInfo info, StreamingContext context)
		{
			Id = (Guid)info.GetValue(nameof(Id), typeof(Guid));
			ConnectionType = (UserType)info.GetValue(nameof(ConnectionType), typeof(UserType));
			Roles = (Guid[])info.GetValue(nameof(Roles), typeof(Guid[]));
		}

		#endregion

		#region Constructors: Internal

		internal SysAdminUnit(Guid id, UserType connectionType, IEnumerable<Guid> roles)
		{
			Id = id;
			ConnectionType = connectionType;
			// The roles sequence is stored as given, not copied.
			Roles = roles;
		}

		#endregion

		#region Methods: Internal

		internal static SysAdminUnit GetGeneralRootAdminUnitGroup()
		{
			// The root group lists itself as its only role, so role-keyed values for the root
			// group match it.
			return new SysAdminUnit(GeneralRootAdminUnitGroupId, UserType.General, new[] {GeneralRootAdminUnitGroupId});
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize
		/// the object.
		/// </summary>
		/// <param name="info">Stores the data to be serialized.</param>
		/// <param name="context">Describes the source and destination of a given serialized
		/// stream.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(nameof(Id), Id);
			info.AddValue(nameof(ConnectionType), ConnectionType);
			// Roles are written as an array because the deserializing constructor casts them back
			// to Guid[].
			info.AddValue(nameof(Roles), Roles.ToArray());
		}

		public object Clone() => new SysAdminUnit(this);

		#endregion
	}
}
