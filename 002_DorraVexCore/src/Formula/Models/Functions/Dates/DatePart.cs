namespace DorraVex.Core.Formula.Models.Functions.Dates
{

	#region Enum: DatePart

	/// <summary>
	/// Part of a date that date functions add or count.
	/// </summary>
	public enum DatePart
	{
		Year,
		Quarter,
		Month,
		Week,
		Day,
		Hour,
		Minute,
		Second
	}

	#endregion

}
