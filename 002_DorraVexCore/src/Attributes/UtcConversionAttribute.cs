namespace DorraVex.Core.Attributes
{
	using System;

	/// <summary>
	/// Атрибут указывает, что поле имеет тип DateTime, но хранит значение LocalDateTime (без даты). 
    /// По-умулчанию предполагается, что поле дату-время без указания локализации и при подготовке запроса конвертируется в UTC.
    /// </summary>

	[AttributeUsage(AttributeTargets.Property)]
	public class UtcConversionAttribute : Attribute 
	{
	}
}
