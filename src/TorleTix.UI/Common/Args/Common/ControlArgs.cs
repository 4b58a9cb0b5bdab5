using System.Windows;

namespace TorleTix.UI.Common.Args.Common
{
	/// <summary>
	/// Represents common layout arguments for controls.
	/// </summary>
	public class ControlArgs
	{
		#region Properties

		/// <summary>
		/// Gets or sets the margin applied to the control.
		/// </summary>
		public Thickness? Margin { get; set; }

		/// <summary>
		/// Gets or sets the padding applied to the control.
		/// </summary>
		public Thickness? Padding { get; set; }

		/// <summary>
		/// Gets or sets the minimum width of the control.
		/// </summary>
		public double? MinWidth { get; set; }

		/// <summary>
		/// Gets or sets the width of the control.
		/// </summary>
		public double? Width { get; set; }

		/// <summary>
		/// Gets or sets the maximum width of the control.
		/// </summary>
		public double? MaxWidth { get; set; }

		/// <summary>
		/// Gets or sets the minimum height of the control.
		/// </summary>
		public double? MinHeight { get; set; }

		/// <summary>
		/// Gets or sets the height of the control.
		/// </summary>
		public double? Height { get; set; }

		/// <summary>
		/// Gets or sets the maximum height of the control.
		/// </summary>
		public double? MaxHeight { get; set; }

		#endregion
	}
}
