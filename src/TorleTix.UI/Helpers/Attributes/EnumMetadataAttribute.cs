using System;

namespace TorleTix.UI.Helpers.Attributes
{
	/// <summary>
	/// Display metadata of an enum field, read by <see cref="Converters.EnumMetadataConverter"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumMetadataAttribute : Attribute
	{
		/// <summary>
		/// The text shown for the value.
		/// </summary>
		public string? Name { get; set; }
	}
}
