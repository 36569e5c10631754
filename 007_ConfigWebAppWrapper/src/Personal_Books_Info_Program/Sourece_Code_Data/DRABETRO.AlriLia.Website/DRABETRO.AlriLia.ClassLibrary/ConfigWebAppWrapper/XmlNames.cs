namespace DRABETRO.AlriLia.ClassLibrary.ConfigWebAppWrapper
{
	/// <summary>
	/// Config WEB 어플리케이션 API 의 반환 XML 에 들어 있는 요소의 이름
	/// </summary>
	internal static class ReturnXmlElementNames
	{
		/// <summary>
		/// XML names match case-sensitively, so "RET" and "MSG" must stay upper case to match the
		/// response.
		/// </summary>
		internal const string AlriLiaConfig = @"AlriLiaConfig";
		internal const string Ret = @"RET";
		internal const string Msg = @"MSG";
		internal const string ConfigItems = @"ConfigItems";
		internal const string ConfigItem = @"ConfigItem";
		internal const string DisplayName = @"DisplayName";
		internal const string Description = @"Description";
		internal const string Value = @"Value";
	}

	/// <summary>
	/// Config WEB 어플리케이션 API 의 반환 XML 중 특정 요소에 들어 있는 어트리뷰트의 이름
	/// </summary>
	internal static class ReturnXmlAttributeNames
	{
		/// <summary>
		/// 설정항목 요소에 들어 있는 어트리뷰트 이름
		/// </summary>
		internal static class ConfigItem
		{
			/// <summary>
			/// These are read as attributes of ConfigItem, while DisplayName, Description and Value
			/// are read as child elements.
			/// </summary>
			internal const string Name = @"Name";
			internal const string DisplaySequence = @"DisplaySequence";
		}
	}
}
