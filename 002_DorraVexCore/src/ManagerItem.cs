namespace DorraVex.Core
{
	using System;
	using System.Diagnostics;
	using DorraVex.Common;

	#region Class: ManagerItem<TInstance>

	/// <include file="Class.xml" path="Type/Type[@name='ManagerItem{0}']/*" />
	/// <include file="Class.xml" path="Type/Member[@name='T:DorraVex.Core.ManagerItem`1']/*" />
	[DebuggerDisplay("Name = {Name}")]
	public class ManagerItem<TInstance> : IManagerItem<TInstance>
		where TInstance : class, IManagerItemInstance
	{
		/// <summary>
		/// Backing fields. Name uses _name so that HandleNameChanging sees the old value.
		/// </summary>
		private Guid _uId;
		private string _name;
		private TInstance _instance;

		/// <summary>Id.</summary>
		public Guid Id {
			get;
			set;
		}

		/// <summary>Уникальный идентификатор.</summary>
		public Guid UId {
			get {
				return _uId;
			}
			set {
				_uId = value;
			}
		}

		/// <summary>Уникальный идентификатор.</summary>
		public Guid RealUId {
			get;
			set;
		}

		/// <include file="Class.xml" path="Type/Member[@name='P:DorraVex.Core.ManagerItem`1.Name']/*" />
		/// <remarks>
		/// Method can be overriden in derived classes to be aware of older property value before changing.
		/// To do this use <see cref="HandleNameChanging"/> method.
		/// </remarks>
		public virtual string Name {
			get {
				return _name;
			}
			set {
				string oldName = _name;
				// An ordinal, case-sensitive comparison, so renaming only by letter case still
				// fires HandleNameChanging. Setting the same value does nothing.
				if (string.CompareOrdinal(oldName, value) == 0) {
					return;
				}
				_name = value;
				// Called after the new name is stored, with the previous name, which is null on
				// first assignment.
				HandleNameChanging(oldName);
			}
		}

		/// <summary>Заголовок.</summary>
		public virtual LocalizableString Caption {
			get {
				// Caption has no storage of its own. It is Name converted to LocalizableString,
				// and setting it renames the item.
				return Name;
			}
			set {
				Name = value;
			}
		}

		/// <summary>Экземпляр.</summary>
		public virtual TInstance Instance {
			get {
				return _instance;
			}
			set {
				_instance = value;
			}
		}

		/// <summary>Безопасный экземпляр.</summary>
		public virtual TInstance SafeInstance {
			// Same field as Instance, so setting either one replaces both.
			get {
				return _instance;
			}
			set {
				_instance = value;
			}
		}

		/// <summary>Экземпляр.</summary>
		object IManagerItem.Instance {
			get {
				return Instance;
			}
			set {
				TInstance typedValue = value as TInstance;
				// A value of the wrong type, or null, is ignored, so an existing instance cannot
				// be cleared through this interface.
				if (typedValue != null) {
					Instance = typedValue;
				}
			}
		}

		/// <summary>Безопасный экземпляр.</summary>
		object IManagerItem.SafeInstance {
			get {
				return _instance;
			}
			set {
				// Unlike the Instance setter, this stores null for a wrong-type value, clearing
				// the instance.
				_instance = value as TInstance;
			}
		}

		/// <summary>Менеджер.</summary>
		public virtual IManager Manager {
			get {
				// Base items belong to no manager. Subclasses override this.
				return null;
			}
		}

		/// <include file="Class.xml" path="Type/Member[@name='M:DorraVex.Core.ManagerItem`1.HandleNameChanging(System.String)']/*" />
		public virtual void HandleNameChanging(string oldName) {}
	}

	#endregion
}
