/*
 * Serves one API page request: it logs the call, loads master data, checks authorization, opens a
 * clsSystem over the page's SQL connection and dispatches on the mode parameter. The only mode
 * handled validates two optional parameters, fills in defaults, queries pending documents and
 * answers with either a plain OK or the XML string the query returned. Any exception other than
 * ThreadAbortException becomes a FAIL response carrying its message, and the clsSystem is disposed
 * in the finally block whether or not the command ran.
 */
using System;

using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.AlriLia.ClassLibrary.Config;
using DRABETRO.AlriLia.ClassLibrary.ConfigWebAppWrapper;

namespace DRABETRO.AlriLia.Application.Web.Api
{
	public class _system : basePage
	{
		private clsSystem system;

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				WriteRequestLog("_system.aspx");

				SetMasterDefaultData();

				doCheckMasterAuth(ref this.auth);

				this.system = new clsSystem(this.sqlConn, Settings.IsWritingEventLog, Settings.LogFilePath, Settings.DbCommandTimeout);

				doExecuteCommand();
			}
			catch (System.Threading.ThreadAbortException) { }
			catch (Exception ex)
			{
				// ThreadAbortException is caught separately above and ignored, so it never turns
				// into a FAIL response.
				this.xmlCmd.sendResponse("FAIL", ex.Message, null, null);
			}
			finally
			{
				// The field is still null if logging, master data loading or the auth check throws
				// before the constructor runs, hence the check.
				if (this.system != null) this.system.DisposeClass();
			}
		}

		private void doExecuteCommand()
		{
			// Trimming and upper-casing make the mode match regardless of case or padding; a mode
			// that matches no case writes nothing here.
			switch (this.m_sMODE.Trim().ToUpper())
			{
				//발행대기건 조회
				case "GETRESPONSEPENDINGNTSDOCINFO": this.procGetResponsePendingNtsDocInfo(); break;
			}
		}

		//발행대기건 조회
		private void procGetResponsePendingNtsDocInfo()
		{
			ProcReturnInfo returnInfo = default(ProcReturnInfo);

			// ====================================================================================================
			// Requirement :
			// OK, FAIL
			// ERROR NO : 001 ~ 999
			// ====================================================================================================

			// ====================================================================================================
			// ExpectedResponseArrivedTimeInHour : 예상 응답 도착까지 시간
			// 1 ~ 24까지 전송해 주면 되고 default 24 하면 됩니다.
			// ====================================================================================================
			String sExpectedResponseArrivedTimeHour = this.m_hParamData.GetString("ExpectedResponseArrivedTimeInHour").Trim();

			// The integer serves only the range check; the string is what gets passed on, and it
			// becomes "24" when the parameter is empty.
			Int32 iExpectedResponseArrivedTimeHour = 0;

			if (!String.IsNullOrEmpty(sExpectedResponseArrivedTimeHour))
			{
				if (!Int32.TryParse(sExpectedResponseArrivedTimeHour, out iExpectedResponseArrivedTimeHour))
				{
					this.xmlCmd.sendResponse("FAIL", "ExpectedResponseArrivedTimeInHour 파라미터의 값은 1 ~ 24 형식으로 입력해 주세요.(001)", null, "");

					return;
				}

				// For example "0" or "25" fails here with 002, while "abc" already failed the
				// parse with 001.
				if (1 > iExpectedResponseArrivedTimeHour || iExpectedResponseArrivedTimeHour > 24)
				{
					this.xmlCmd.sendResponse("FAIL", "ExpectedResponseArrivedTimeInHour 파라미터의 값은 1 ~ 24 형식으로 입력해 주세요.(002)", null, "");

					return;
				}
			}
			else
			{
				sExpectedResponseArrivedTimeHour = "24";
			}

			// ====================================================================================================
			// SearchRangeLimit : 조회 범위 제한.
			// ====================================================================================================
			String sSearchRangeLimit = this.m_hParamData.GetString("SearchRangeLimit").Trim();

			if (!String.IsNullOrEmpty(sSearchRangeLimit))
			{
				String[] arr_Temp = sSearchRangeLimit.Split(new Char[] { '.'});

				if (arr_Temp.Length != 3)
				{
					this.xmlCmd.sendResponse("FAIL", "SearchRangeLimit 파라미터의 값은 YYYY.MM.DD 형식으로 입력해 주세요.(001)", null, "");

					return;
				}

				// Month and day are padded only for the check, so "2015.3.7" is tested as
				// "2015.03.07" while the unpadded input is still what gets sent to the query. The
				// year is neither trimmed nor padded, so "15.3.7" fails with 002.
				arr_Temp[1] = arr_Temp[1].Trim().PadLeft(2, '0');
				arr_Temp[2] = arr_Temp[2].Trim().PadLeft(2, '0');

				String sValidation = arr_Temp[0] + "." + arr_Temp[1] + "." + arr_Temp[2];

				// The pattern checks digit counts only, so "2015.13.40" is accepted.
				String sPattern = @"^[\d]{4}[.][\d]{2}[.][\d]{2}$";

				System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(sPattern);

				System.Text.RegularExpressions.Match match = reg.Match(sValidation);

				if (!match.Success)
				{
					this.xmlCmd.sendResponse("FAIL", "SearchRangeLimit 파라미터의 값은 YYYY.MM.DD 형식으로 입력해 주세요.(002)", null, "");

					return;
				}
			}
			else
			{
				sSearchRangeLimit = "2010.01.01";
			}

			// ====================================================================================================
			// 발행대기건 조회
			// ====================================================================================================
			returnInfo = this.system.GetResponsePendingNtsDocInfo(sExpectedResponseArrivedTimeHour, sSearchRangeLimit);
			this.doCheckError(ref returnInfo);

			String sRes = returnInfo.ReturnValue as String;

			// A null or non-string ReturnValue yields a bare OK; otherwise the string is sent
			// unchanged as the XML body.
			if (sRes == null)  this.xmlCmd.sendResponse("OK", "", null, "");

			else this.xmlCmd.sendXmlData(sRes);
		}
	}

	/// <summary>
	/// API 호출 리턴 결과 ENUM
	/// </summary>
	public enum ApiReturnResult
	{
		OK,
		FAIL
	}
}
