using System;
using System.Xml.Linq;

namespace DRABETRO.AlriLia.ClassLibrary.ConfigWebAppWrapper
{
	/// <summary>
	/// Holds the RET and MSG values parsed from an API response. The constructor is internal, so
	/// instances are built only inside this assembly, and ReadApiResult extends this class for READ
	/// responses.
	/// </summary>
	public class ApiResult
	{
		#region properties

		public ApiReturnState ReturnState { get; private set; }
		public string Message { get; private set; }
		/// <summary>
		/// Kept so that subclasses can read further elements after the base constructor has parsed
		/// RET and MSG.
		/// </summary>
		protected XDocument ReturnXmlDoc { get; set; }

		#endregion

		#region internal methods

		/// <summary>
		/// 인스턴스를 초기화 합니다.
		/// </summary>
		/// <param name="returnXDoc">API 호출 결과 XML</param>
		/// <exception cref="System.ArgumentNullException">returnXDoc 이 null 입니다.</exception>
		/// <exception cref="ConfigWebAppWrapperException">인스턴스 초기화 도중 예외가 발생한 경우</exception>
		internal ApiResult(XDocument returnXDoc)
		{
			// This is checked outside the try, so the caller gets the ArgumentNullException itself
			// rather than a wrapped one.
			if (returnXDoc == null)
				throw new ArgumentNullException("returnXDoc");

			try
			{
				this.ReturnXmlDoc = returnXDoc;

				// 작업 수행결과
				XElement rootElem = this.ReturnXmlDoc.Element(ReturnXmlElementNames.AlriLiaConfig);
				// If the root element is absent, rootElem is null and this line throws
				// NullReferenceException. That ends up in the general catch, not the schema catch.
				XElement retElem = rootElem.Element(ReturnXmlElementNames.Ret);
				XElement msgElem = rootElem.Element(ReturnXmlElementNames.Msg);
				if (retElem == null)
				{
					throw new ApiResultXmlSchemaException(@"반환결과 요소가 존재하지 않습니다.");
				}
				if (msgElem == null)
				{
					throw new ApiResultXmlSchemaException(@"메시지 요소가 존재하지 않습니다.");
				}
				// Enum.Parse is case-sensitive here, so the RET text must be exactly Nothing, OK
				// or FAIL, or a number. A number parses even when no member has that value. Any
				// other text throws ArgumentException, which the general catch wraps.
				this.ReturnState = (ApiReturnState)Enum.Parse(typeof(ApiReturnState), retElem.Value);
				this.Message = msgElem.Value;
			}
			catch (ApiResultXmlSchemaException ex)
			{
				// API 실행 결과 XML 스키마에 문제가 있음
				throw new ConfigWebAppWrapperException(@"Api 실행 결과 인스턴스를 초기화 하는 도중 Api 실행 결과 XML 문서의 스키마에서 문제가 발견 되는 예외가 throw 되었습니다.", ex);
			}
			catch (Exception ex)
			{
				// 그 외 예외
				throw new ConfigWebAppWrapperException(@"Api 실행 결과 인스턴스를 초기화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
			}
		}

		#endregion
	}

	/// <summary>
	/// DRABETRO.AlriLia.ClassLibrary.ConfigWebAppWrapper.dll 어셈블리에서 명시적으로 throw 하는 예외
	/// </summary>
	public class ConfigWebAppWrapperException : ApplicationException
	{
		public ConfigWebAppWrapperException()
		{ }

		public ConfigWebAppWrapperException(string message)
			: base(message)
		{ }

		public ConfigWebAppWrapperException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}

	/// <summary>
	/// API 호출 결과가 반환되는 XML 문서의 스키마에 문제가 있는 경우 throw 되는 예외
	/// </summary>
	public class ApiResultXmlSchemaException : ConfigWebAppWrapperException
	{
		/// <summary>
		/// Constructors in this assembly catch this type and wrap it, so callers find it as the
		/// InnerException of a ConfigWebAppWrapperException.
		/// </summary>
		public ApiResultXmlSchemaException()
		{ }

		public ApiResultXmlSchemaException(string message)
			: base(message)
		{ }

		public ApiResultXmlSchemaException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}

	/// <summary>
	/// Member order fixes the numeric values (Nothing 0, OK 1, FAIL 2) that a numeric RET text maps
	/// to, so reordering changes results. Nothing is also the value ReturnState has before it is
	/// parsed.
	/// </summary>
	public enum ApiReturnState
	{
		Nothing,
		OK,
		FAIL
	}
}
