/*
 * Settings for creating a user task activity: start, duration and reminder offsets, title, type,
 * column values, completion filter and priority.
 */
using System;
using DorraVex.Common;
using System.Collections.Generic;

namespace DorraVex.Core.Process
{
	public class UserTaskActivityInfo
	{
		public UserTaskActivityInfo()
		{
		}
		public ProcessDateOffset StartOffset { get; set; } 
		public ProcessDateOffset Duration { get; set; }
		public ProcessDateOffset RemindOffset { get; set; }
		public string Title { get; set; }
		public Guid TypeId { get; set; }
		public Dictionary<string, object> ColumnValues { get; set; }
		/// <summary>
		/// Defaults to true unless the caller assigns false.
		/// </summary>
		public bool IsSetProcessListener { get; set; } = true; 
		public Option<string> CompletionFilter { get; set; }
		public Guid PriorityId { get; set;}
	}
	
}
