namespace Jalreza.Core
{
	public enum FontSize
	{
		Small,
		Medium,
		Large
	}

	public enum Culture
	{
		English,
		German,
		Spanish,
		French,
		Italian,
		Portuguese,
		Russian,
		Korean,
		Chinese,
		Japanese,
		Vietnamese
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}

	//None, Unspecified and FromParent all mean "not set": the data's alignment is taken
	public enum HorizontalAlignment
	{
		/// <summary>
		/// the three names share the value 0, so they compare equal and reading any of them from
		/// JSON gives the same value
		/// </summary>
		None = 0,
		Unspecified = 0,
		FromParent = 0,
		Left,
		Center,
		Right,
		CenterAndStretch
	}

	public enum VerticalAlignment
	{
		/// <summary>
		/// the same holds here: None, Unspecified and FromParent are one value
		/// </summary>
		None = 0,
		Unspecified = 0,
		FromParent = 0,
		Top,
		Middle,
		Bottom,
		MiddleAndStretch
	}
}
