using System;
using System.Xml.Linq;
using System.Collections.Specialized;
using System.Net;
using DRABETRO.CommonLibrary;
using DRABETRO.CommonLibrary.WebAppWrapper;

namespace DRABETRO.AlriLia.ClassLibrary.ConfigWebAppWrapper
{
	/// <summary>
	/// 설정 WEB 어플리케이션 API를 호출하는 래퍼
	/// </summary>
	public class ConfigApiWrapper : WebAppWrapper
	{
		#region nested types

		/// <summary>
		/// 설정항목 API 페이지 이름
		/// </summary>
		internal static class PageNames
		{
			public const string Create = @"_Create.aspx";
			public const string Read = @"_Read.aspx";
			public const string Update = @"_Update.aspx";
			public const string Delete = @"_Delete.aspx";
		}

		/// <summary>
		/// 설정항목 API 페이지에서 사용하는 파라미터의 이름
		/// </summary>
		internal static class ParamNames
		{
			/// <summary>
			/// These strings are the form field names sent to the API pages, so renaming one
			/// changes the request itself.
			/// </summary>
			public const string MasterKey = @"MasterKey";
			public const string ConfigItemName = @"Name";
			public const string ConfigItemDisplaySequenceModifyValue = @"DisplaySequence";
			public const string ConfigItemDisplayName = @"DisplayName";
			public const string ConfigItemDescription = @"Description";
			public const string ConfigItemValue = @"Value";
		}

		#endregion

		#region constructors

		/// <summary>
		/// 인스턴스를 초기화 합니다.
		/// </summary>
		/// <param name="configWebAppUrl">설정 WEB 어플리케이션 URL</param>
		/// <exception cref="System.ArgumentNullException">configWebAppUrl 가 null 인 경우</exception>
		public ConfigApiWrapper(string configWebAppUrl)
			: base(configWebAppUrl)
		{ }

		#endregion

		#region public methods

		/// <summary>
		/// 설정항목 생성 API 를 호출합니다.
		/// <para>중간에 예외가 발생 할 경우 예외 처리를 해 주어야 합니다.</para>
		/// </summary>
		/// <param name="masterKey">"MasterKey"</param>
		/// <param name="configItemName">설정항목 이름</param>
		/// <param name="configItemDisplayName">설정항목 표시이름, null 가능</param>
		/// <param name="configItemDescription">설정항목 설명, null 가능</param>
		/// <param name="configItemValue">설정항목 값, null 가능</param>
		/// <returns>API 호출 결과를 담은 인스턴스</returns>
		/// <exception cref="System.ArgumentNullException">masterKey, configitemName 이 null 인 경우</exception>
		/// <exception cref="ConfigWebAppWrapperException">함수를 실행 도중 예외가 발생한 경우</exception>
		public ApiResult Create(string masterKey, string configItemName, string configItemDisplayName, string configItemDescription, string configItemValue)
		{
			// Empty strings are rejected too, still as ArgumentNullException. These checks sit
			// outside the try, so they reach the caller unwrapped. Everything inside the try is
			// wrapped once more, including a ConfigWebAppWrapperException already thrown by
			// ApiRequest.
			if (string.IsNullOrEmpty(masterKey))
				throw new ArgumentNullException("masterKey");

			if (string.IsNullOrEmpty(configItemName))
				throw new ArgumentNullException("configItemName");

			ApiResult ret = null;
			try
			{
				NameValueCollection reqParams = new NameValueCollection();
				reqParams.Add(ParamNames.MasterKey, masterKey);
				reqParams.Add(ParamNames.ConfigItemName, configItemName);
				// A null value leaves the field out of the request, while an empty string is sent
				// as an empty value.
				if (configItemDisplayName != null)
					reqParams.Add(ParamNames.ConfigItemDisplayName, configItemDisplayName);
				if (configItemDescription != null)
					reqParams.Add(ParamNames.ConfigItemDescription, configItemDescription);
				if (configItemValue != null)
					reqParams.Add(ParamNames.ConfigItemValue, configItemValue);

				XDocument apiXDoc = this.ApiRequest(PageNames.Create, reqParams);
				ret = new ApiResult(apiXDoc);
			}
			catch (Exception ex)
			{
				throw new ConfigWebAppWrapperException("CREATE API 를 호출 해서 그 결과를 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
			}

			return ret;
		}

		/// <summary>
		/// 설정항목 읽기 API 를 호출합니다.
		/// <para>중간에 예외가 발생 할 경우 예외 처리를 해 주어야 합니다.</para>
		/// </summary>
		/// <param name="masterKey">"MasterKey", null 가능</param>
		/// <param name="configItemName">설정항목 이름</param>
		/// <returns>API 호출 결과를 담은 인스턴스</returns>
		/// <exception cref="System.ArgumentException">masterKey, configitemName 이 Empty 인 경우</exception>
		/// <exception cref="ConfigWebAppWrapperException">API 를 호출하는 도중 예외가 발생한 경우</exception>
		public ReadApiResult Read(string masterKey, string configItemName)
		{
			// In Read, null means the filter is not sent, and only the empty string is rejected,
			// as ArgumentException. Create, Update and Delete instead reject both null and empty.
			if (masterKey != null)
			{
				if (masterKey == string.Empty)
					throw new ArgumentException("masterKey");
			}
			if (configItemName != null)
			{
				if (configItemName == string.Empty)
					throw new ArgumentException("configItemName");
			}

			ReadApiResult ret = null;
			try
			{
				// This stays null when both filters are null, and that null is passed on to
				// ApiRequest and RequestPage as is.
				NameValueCollection reqParams = null;
				if (masterKey != null
					|| configItemName != null)
				{
					reqParams = new NameValueCollection();
				}
				// reqParams was always created above whenever this value is non-null.
				if (masterKey != null)
					reqParams.Add(ParamNames.MasterKey, masterKey);
				if (configItemName != null)
					reqParams.Add(ParamNames.ConfigItemName, configItemName);

				XDocument apiXDoc = this.ApiRequest(PageNames.Read, reqParams);
				ret = new ReadApiResult(apiXDoc);
			}
			catch (Exception ex)
			{
				throw new ConfigWebAppWrapperException("READ API 를 호출 해서 그 결과를 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
			}

			return ret;
		}

		/// <summary>
		/// 다른 어플리케이션에서 설정항목들을 모두 읽어오기 위해 READ API 를 호출 합니다. 
		/// <para>호출 결과를 나타내는 인스턴스에 속성에 설정한 MasterKey 값이 설정된 설정항목들만 포함 하게 됩니다.</para>
		/// <para>중간에 예외가 발생 할 경우 예외 처리를 해 주어야 합니다.</para>
		/// </summary>
		/// <param name="masterKey">"MasterKey"</param>
		/// <returns>API 호출 결과를 담은 인스턴스</returns>
		/// <exception cref="ConfigWebAppWrapperException">API 를 호출하는 도중 예외가 발생한 경우</exception>
		public ReadApiResult ReadAll(string masterKey)
		{
			// A null masterKey makes this the same call as ReadAllWithoutMasterKey, and an empty
			// one throws ArgumentException.
			return this.Read(masterKey, null);
		}

		/// <summary>
		/// 관리 프로그램의 설정항목들을 모두 읽어오기 위해 READ API 를 호출 합니다.
		/// <para>호출 결과를 나타내는 인스턴스에 모든 설정항목이 포함되게 됩니다.</para>
		/// <para>중간에 예외가 발생 할 경우 예외 처리를 해 주어야 합니다.</para>
		/// </summary>
		/// <returns>API 호출 결과를 담은 인스턴스</returns>
		/// <exception cref="ConfigWebAppWrapperException">API 를 호출하는 도중 예외가 발생한 경우</exception>
		public ReadApiResult ReadAllWithoutMasterKey()
		{
			return this.Read(null, null);
		}

		/// <summary>
		/// 관리 프로그램의 특정 설정항목을 읽어오기 위해 READ API 를 호출 합니다.
		/// <para>호출 결과를 나타내는 인스턴스에 이름이 configItemName 인 설정항목만을 포함하게 됩니다.</para>
		/// <para>중간에 예외가 발생 할 경우 예외 처리를 해 주어야 합니다.</para>
		/// </summary>
		/// <param name="configItemName">설정항목 이름</param>
		/// <returns>API 호출 결과를 담은 인스턴스</returns>
		/// <exception cref="System.ArgumentException">configitemName 이 Empty 인 경우</exception>
		/// <exception cref="ConfigWebAppWrapperException">API 를 호출하는 도중 예외가 발생한 경우</exception>
		public ReadApiResult ReadWithoutMasterKey(string configItemName)
		{
			return this.Read(null, configItemName);
		}

		/// <summary>
		/// 설정항목 갱신 API를 호출 합니다.
		/// <para>중간에 예외가 발생 할 경우 예외 처리를 해 주어야 합니다.</para>
		/// </summary>
		/// <param name="masterKey">"MasterKey"</param>
		/// <param name="configItemName">설정항목 이름</param>
		/// <param name="displaySequenceModifyValue">
		/// <para>설정항목 표시순서를 수정하기 위한 값으로, [부호][숫자] 형식의 문자열로 바뀌어 전달됩니다.</para>
		/// <para>그리고 0 을 쓰면 표시순서를 수정하지 않겠다는 뜻입니다.</para>
		/// </param>
		/// <param name="configItemDisplayName">설정항목 표시이름, null 가능</param>
		/// <param name="configItemDescription">설정항목 설명, null 가능</param>
		/// <param name="configItemValue">설정항목 값, null 가능</param>
		/// <returns>API 호출 결과를 담은 인스턴스</returns>
		/// <exception cref="System.ArgumentNullException">masterKey, configItemName 이 null 인 경우</exception>
		/// <exception cref="ConfigWebAppWrapperException">API 를 호출하는 도중 예외가 발생한 경우</exception>
		public ApiResult Update(string masterKey, string configItemName, int displaySequenceModifyValue, string configItemDisplayName, string configItemDescription, string configItemValue)
		{
			// 잘못된 파라미터
			if (string.IsNullOrEmpty(masterKey))
				throw new ArgumentNullException("masterKey");
			if (string.IsNullOrEmpty(configItemName))
				throw new ArgumentNullException("configItemName");

			ApiResult ret = null;
			try
			{
				// Adds a sign so the server always gets [sign][digits]. For example, 3 becomes "3"
				// and then "+3", and -2 becomes "+-2" and then "-2". Zero becomes "+0", which the
				// check below leaves out.
				string displaySequenceModifyString = displaySequenceModifyValue.ToString().Insert(0, "+").Replace("+-", "-");
				NameValueCollection reqParams = new NameValueCollection();
				reqParams.Add(ParamNames.MasterKey, masterKey);
				reqParams.Add(ParamNames.ConfigItemName, configItemName);
				// Zero means the display order is left unchanged, so the parameter is not sent at
				// all rather than sent as "+0".
				if (displaySequenceModifyString != "+0")
					reqParams.Add(ParamNames.ConfigItemDisplaySequenceModifyValue, displaySequenceModifyString);
				if (configItemDisplayName != null)
					reqParams.Add(ParamNames.ConfigItemDisplayName, configItemDisplayName);
				if (configItemDescription != null)
					reqParams.Add(ParamNames.ConfigItemDescription, configItemDescription);
				if (configItemValue != null)
					reqParams.Add(ParamNames.ConfigItemValue, configItemValue);

				XDocument apiXDoc = this.ApiRequest(PageNames.Update, reqParams);
				ret = new ApiResult(apiXDoc);
			}
			catch (Exception ex)
			{
				throw new ConfigWebAppWrapperException("UPDATE API 를 호출 해서 그 결과를 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
			}

			return ret;
		}

		/// <summary>
		/// 설정항목 삭제 API 를 호출합니다.
		/// <para>중간에 예외가 발생 할 경우 예외 처리를 해 주어야 합니다.</para>
		/// <para>마스터 key 가 일치하지 않는 설정항목은 삭제 할 수 없습니다.</para>
		/// </summary>
		/// <param name="masterKey">"MasterKey"</param>
		/// <param name="configItemName">설정항목 이름</param>
		/// <returns>API 호출 결과를 담은 인스턴스</returns>
		/// <exception cref="System.ArgumentNullException">masterKey, configitemName 이 null 인 경우</exception>
		/// <exception cref="ConfigWebAppWrapperException">함수를 실행 도중 예외가 발생한 경우</exception>
		public ApiResult Delete(string masterKey, string configItemName)
		{
			if (string.IsNullOrEmpty(masterKey))
				throw new ArgumentNullException("masterKey");
			if (string.IsNullOrEmpty(configItemName))
				throw new ArgumentNullException("configItemName");

			ApiResult ret = null;
			try
			{
				NameValueCollection reqParams = new NameValueCollection();
				reqParams.Add(ParamNames.MasterKey, masterKey);
				reqParams.Add(ParamNames.ConfigItemName, configItemName);

				XDocument apiXDoc = this.ApiRequest(PageNames.Delete, reqParams);
				ret = new ApiResult(apiXDoc);
			}
			catch (Exception ex)
			{
				throw new ConfigWebAppWrapperException("DELETE API 를 호출 해서 그 결과를 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
			}

			return ret;
		}

		#endregion

		#region private methods

		/// <summary>
		/// AlriLia 설정WEB 어플리케이션의 API를 호출하고 그 결과를 XML 형식으로 받아옵니다.
		/// </summary>
		/// <param name="reqPageName">페이지 이름. 예를 들어 http://localhost:8888/_Create.aspx 를 호출 하는데 사용하는 URL 이라면 _Create.aspx 입니다.</param>
		/// <param name="reqParams">API 화면을 호출 하는데 사용하는 파라미터들을 나타내는 NameValueCollection</param>
		/// <returns>API 실행 결과를 나타내는 XML</returns>
		/// <exception cref="ConfigWebAppWrapperException">API 를 호출 하는 과정에서 문제가 발생했을 경우</exception>
		private XDocument ApiRequest(string reqPageName, NameValueCollection reqParams)
		{
			XDocument ret = null;
			try
			{
				// Every API page is called with POST and form-encoded parameters. Any failure
				// here, including reading XML from the response, is wrapped in
				// ConfigWebAppWrapperException.
				WebResponse response = this.RequestPage(reqPageName, @"POST", @"application/x-www-form-urlencoded", reqParams);
				ret = HttpLib.GetXmlFromResponse(response);
			}
			catch (Exception ex)
			{
				throw new ConfigWebAppWrapperException(@"API 를 호출 한 뒤 그 결과를 XML 로 받아오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
			}

			return ret;
		}

		#endregion
	}
}
