namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Process schema element manager item.
	/// </summary>
	public class ProcessSchemaElementManagerItem : ManagerItem<ProcessSchemaBaseElement>
	{
		#region Fields: Private
		private LocalizableString _caption;

		/// <summary>
		/// Items are visible unless hidden; only visible items are meant to be shown in the editor
		/// context menu.
		/// </summary>
		private bool _isVisible = true;

		private LocalizableString _groupCaption;

		private LocalizableString _description;

		private Collection<Guid> _allowedOutgoingSequenceFlows;
		#endregion

		#region Constructors: Public

		public ProcessSchemaElementManagerItem() 
		{
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Schema name.
		/// </summary>
		public override string Name { get; set; }

		/// <summary>
		/// Shcema localized caption.
		/// </summary>
		public override LocalizableString Caption {
			get => _caption;
			// Assignment merges the new value with the current one instead of replacing it.
			set => _caption = LocalizableString.Merge(_caption, value);
		}

		public LocalizableString GroupCaption {
			get => _groupCaption;
			set => _groupCaption = LocalizableString.Merge(_groupCaption, value);
		}

		/// <summary>
		/// Indicates whether should the instance be shown in editor context menu.
		/// </summary>
		public bool IsVisible {
			get => _isVisible;
			set => _isVisible = value;
		}

		/// <summary>
		/// Schema localized description.
		/// </summary>
		public LocalizableString Description {
			get => _description;
			set => _description = LocalizableString.Merge(_description, value);
		}

		/// <summary>
		/// Image list name.
		/// </summary>
		public string ImageList { get; set; }

		/// <summary>
		/// Image name.
		/// </summary>
		public string Image { get; set; }

		/// <summary>
		/// Menu image name.
		/// </summary>
		public string MenuImage { get; set; }

		/// <summary>
		/// Type full name.
		/// </summary>
		public string TypeName { get; set; }

		public ProcessSchemaElementManagerItemKind Kind { get; set; }

		public string DragGroupName { get; set; }

		public Collection<Guid> AllowedOutgoingSequenceFlows {
			// Created on first read, so reading it never gives null;
			// HasAllowedOutgoingSequenceFlows checks the field so it does not create the list.
			get => _allowedOutgoingSequenceFlows ?? (_allowedOutgoingSequenceFlows = new Collection<Guid>());
		}

		public bool HasAllowedOutgoingSequenceFlows {
			// False both when the list was never created and when it is empty.
			get => _allowedOutgoingSequenceFlows != null && _allowedOutgoingSequenceFlows.Count > 0;
		}

		public bool HasParametersEditPage { get; set; }

		public bool HasSourceCode { get; set; }
		#endregion
	}
}
