namespace CURE
{
	/// <summary>
	/// The control's string table. Its strings are hidden from a reader and stay hidden: this
	/// class holds no text, decodes nothing and returns null for every offset.
	/// </summary>
	internal static class StringLookup
	{
		public static string GetString(int offset)
		{
			return null;
		}
	}
}
