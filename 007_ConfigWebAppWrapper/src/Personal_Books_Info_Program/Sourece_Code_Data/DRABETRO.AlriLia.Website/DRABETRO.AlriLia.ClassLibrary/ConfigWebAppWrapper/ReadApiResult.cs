/*
 * Turns the XML returned by the configuration READ call into a collection of configuration items,
 * building on ApiResult, whose constructor runs first and sets ReturnState and Message. When the
 * state is FAIL, or the ConfigItems element has no children, ConfigItems stays null, so callers
 * must check for null before reading it. Each ConfigItem element must have both required
 * attributes and exactly one DisplayName, Description and Value child before an item is built. Any
 * problem, schema-related or not, reaches the caller as a ConfigWebAppWrapperException that wraps
 * the original exception.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using DRABETRO.AlriLia.ClassLibrary.Config;

namespace DRABETRO.AlriLia.ClassLibrary.ConfigWebAppWrapper
{
	public class ReadApiResult : ApiResult
	{
		/// <summary>
		/// Null when the state is FAIL or when the ConfigItems element has no child elements.
		/// </summary>
		public ConfigItemCollection ConfigItems { get; private set; }

		/// <summary>
		/// XML 결과 문서를 지정해서 READ API 호출 결과 인스턴스를 초기화하는 도중 문제가 발생하면 예외를 throw 합니다.
		/// </summary>
		/// <param name="returnXDoc">설정WEB 어플리케이션 API 를 호출해서 받아온 XML 문서 인스턴스</param>
		/// <exception cref="System.ArgumentNullException">returnXDoc 이 null 인 경우</exception>
		/// <exception cref="ConfigWebAppWrapperException">인스턴스를 초기화 하는 도중 예외가 발생한 경우</exception>
		public ReadApiResult(XDocument returnXDoc)
			: base(returnXDoc)
		{
			// Only FAIL stops here; a Nothing or OK state still requires the ConfigItems element.
			try
			{
				// 조회 실패인 경우라면 더 진행 하지 않는다.
				if (this.ReturnState == ApiReturnState.FAIL)
					return;

				// The base constructor has already read RET and MSG from the AlriLiaConfig root,
				// so reaching this line means that root exists.
				XElement configItemsElem = this.ReturnXmlDoc.Element(ReturnXmlElementNames.AlriLiaConfig)
					.Element(ReturnXmlElementNames.ConfigItems);

				if (configItemsElem == null)
					throw new ApiResultXmlSchemaException(@"설정항목들(ConfigItems) 요소가 존재하지 않습니다.");

				// 설정항목이 존재하지 않을 경우에는 ConfigItems 를 null 로 놔 두면 된다.
				if (configItemsElem.Elements().Count() == 0)
					return;

				// The emptiness check counts children of any name, but the loop reads only
				// ConfigItem children, so children that all have other names give an empty
				// collection rather than null.
				this.ConfigItems = new ConfigItemCollection();
				int tryIntValue;
				bool parseSucceeded;
				foreach (var configItemElem in configItemsElem.Elements(ReturnXmlElementNames.ConfigItem))
				{
					if (configItemElem.Attribute(ReturnXmlAttributeNames.ConfigItem.Name) == null)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소에 이름(Name) 속성이 존재하지 않습니다.");

					if (configItemElem.Attribute(ReturnXmlAttributeNames.ConfigItem.DisplaySequence) == null)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소에 표시순서(DisplaySequence) 속성이 존재하지 않습니다.");

					// A value such as "3" passes and later becomes 3, while "abc" or an empty
					// attribute stops the whole read.
					parseSucceeded = int.TryParse(configItemElem.Attribute(ReturnXmlAttributeNames.ConfigItem.DisplaySequence).Value, out tryIntValue);
					if (parseSucceeded == false)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소의 값이 인식 가능한 값이 아닙니다.");

					// Element returns null when the child is absent, and it returns only the first
					// match, so a second copy is rejected rather than ignored.
					if (configItemElem.Element(ReturnXmlElementNames.DisplayName) == null)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소의 하위에 표시이름(DisplayName) 요소가 존재하지 않습니다.");
					if (configItemElem.Elements(ReturnXmlElementNames.DisplayName).Count() >= 2)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소의 하위에 표시이름(DisplayName) 요소가 2개 이상 존재합니다.");

					if (configItemElem.Element(ReturnXmlElementNames.Description) == null)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소의 하위에 설명(Description) 요소가 존재하지 않습니다.");
					if (configItemElem.Elements(ReturnXmlElementNames.Description).Count() >= 2)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소의 하위에 설명(Description) 요소가 2개 이상 존재합니다.");

					if (configItemElem.Element(ReturnXmlElementNames.Value) == null)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소의 하위에 값(Value) 요소가 존재하지 않습니다.");
					if (configItemElem.Elements(ReturnXmlElementNames.Value).Count() >= 2)
						throw new ApiResultXmlSchemaException(@"설정항목(ConfigItem) 요소의 하위에 값(Value) 요소가 2개 이상 존재합니다.");

					// Items are added in document order, and an empty child element gives an empty
					// string.
					ConfigItem newConfigItem = new ConfigItem(configItemElem.Attribute(ReturnXmlAttributeNames.ConfigItem.Name).Value);
					newConfigItem.DisplaySequence = int.Parse(configItemElem.Attribute(ReturnXmlAttributeNames.ConfigItem.DisplaySequence).Value);
					newConfigItem.DisplayName = configItemElem.Element(ReturnXmlElementNames.DisplayName).Value;
					newConfigItem.Description = configItemElem.Element(ReturnXmlElementNames.Description).Value;
					newConfigItem.Value = configItemElem.Element(ReturnXmlElementNames.Value).Value;

					this.ConfigItems.Add(newConfigItem);
				}
			}
			catch (ApiResultXmlSchemaException ex)
			{
				// API 실행 결과 XML 스키마에 문제가 있음
				throw new ConfigWebAppWrapperException(@"API 결과 XML 문서를 지정해서 READ API 호출 결과 인스턴스를 초기화하는 도중 Api 실행 결과 XML 문서의 스키마에 문제가 발견 되는 예외가 throw 되었습니다.", ex);
			}
			catch (Exception ex)
			{
				// 그 외 예외
				throw new ConfigWebAppWrapperException(@"API 결과 XML 문서를 지정해서 READ API 호출 결과 인스턴스를 초기화하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
			}
		}
	}
}
