namespace TorleTix.UI.Helpers.WindowBuilders.Factories
{
	/// <summary>
	/// Creates <see cref="WindowBuilder"/>s.
	/// </summary>
	public static class WindowBuilderFactory
	{
		/// <summary>
		/// A builder with no settings.
		/// </summary>
		public static WindowBuilder Create() => new();
	}
}
