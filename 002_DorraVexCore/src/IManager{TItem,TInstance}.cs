/*
 * Declares a typed manager whose items wrap class instances. Items and instances can each be
 * looked up by UId or by name. Every lookup has both a Find form and a Get form.
 */
using System;

namespace DorraVex.Core
{
	public interface IManager<TItem, TInstance> : IManager
		where TItem : IManagerItem<TInstance>
		where TInstance : class
	{

		TItem FindItemByUId(Guid uid);
		TItem GetItemByUId(Guid uid);

		TItem FindItemByName(string name);
		TItem GetItemByName(string name);

		TInstance FindInstanceByUId(Guid uid);
		TInstance GetInstanceByUId(Guid uid);

		TInstance FindInstanceByName(string name);
		TInstance GetInstanceByName(string name);
	}
}
