using System;

namespace DorraVex.Core.Packages
{
	internal class ItemDownloadedEventArgs : EventArgs
	{
		/// <summary>
		/// Пусть к директории скачанного элемента.
		/// </summary>
		public string DownloadedItemPath { get; set; }
		public PackageContentItemType ItemType { get; set; }
	}
}
