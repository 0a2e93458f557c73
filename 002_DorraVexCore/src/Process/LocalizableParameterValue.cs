/*
 * Holds one parameter value that is either a plain string or a LocalizableString, as chosen by
 * IsLocalizable. Value reads and writes whichever of the two stores is active.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	[Serializable]
	public class LocalizableParameterValue
	{
		private LocalizableString _localizableValue;

		internal LocalizableParameterValue(LocalizableString localizableString)
		{
			ValidateUtilities.CheckArgumentNull(localizableString, nameof(localizableString));
			IsLocalizable = true;
			LocalizableValue = localizableString;
		}

		public LocalizableParameterValue(string value, bool isLocalizable)
		{
			IsLocalizable = isLocalizable;
			Value = value;
		}

		private string NotLocalizableValue { get; set; }

		public LocalizableString LocalizableValue
		{
			// Creates an empty LocalizableString on first access, so Value can be read or set
			// before any localizable value is assigned.
			get => _localizableValue ?? (_localizableValue = new LocalizableString());
			private set => _localizableValue = LocalizableString.Merge(_localizableValue, value);
		}

		public string Value
		{
			// In the plain string case, Value is null until a value is set.
			get => IsLocalizable ? LocalizableValue.Value : NotLocalizableValue;
			private set
			{
				if (IsLocalizable)
				{
					LocalizableValue.Value = value;
				}
				else
				{
					NotLocalizableValue = value;
				}
			}
		}

		public bool IsLocalizable { get; private set; }
	}
}
