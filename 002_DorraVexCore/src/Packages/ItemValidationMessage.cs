/*
 * Serializable pairing of a package item with a validation result message about it.
 */
using System;
using System.Xml.Serialization;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	[Serializable]
	public class ItemValidationMessage 
	{
		 public ItemValidationMessage(Descriptor item, ResultMessage message) {
			Item = item;
			Message = message;
		}

		public Descriptor Item { get; set; }

		public ResultMessage Message { get; set; }
	}
}
