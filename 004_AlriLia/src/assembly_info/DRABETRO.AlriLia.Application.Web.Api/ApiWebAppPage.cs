/*
 * Base class for API pages that turns each request into an XML reply and logs it to the event log.
 * The constructor starts a stopwatch, makes a per-request key and loads settings. Process runs the
 * subclass's DoWork and rewraps any exception, and ErrorAction turns an exception into a FAIL
 * reply carrying the request key. WriteResponseXml stops the timer, writes one event-log entry
 * describing request, response, settings, debug and timing, then writes the XML to the HTTP
 * response. Subclasses call GetRequestParamWrapper to validate and read parameters and
 * GetAlriLiaSystem to open the system on the master database.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using DRABETRO.CommonLibrary;
using DRABETRO.CommonLibrary.TorlaLor;
using DRABETRO.AlriLia.ClassLibrary;

#endregion

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public abstract class ApiWebAppPage : TorlaLorPage
    {
        /// <summary>
        /// Name of the request parameter whose value MaskPassword replaces before logging; it is
        /// the same name ReqParamWrapper reads as MngPwd.
        /// </summary>
        private const string PasswordParamName = "mng_pwd";
        private const string MaskedValue = "****";
        /// <summary>
        /// Server variable names whose values MaskServerVariables replaces with MaskedValue,
        /// matched without regard to case; any variable not listed is logged with its real value.
        /// </summary>
        private static readonly string[] SensitiveServerVariableNames =
        {
            "QUERY_STRING", "HTTP_COOKIE", "AUTH_PASSWORD", "HTTP_AUTHORIZATION",
            "ALL_HTTP", "ALL_RAW", "UNENCODED_URL", "HTTP_URL", "CACHE_URL"
        };

        //
        // Constructor
        //

        protected ApiWebAppPage()
        {
            // Started first, so the logged ElapsedTime also covers the settings load done later in
            // this constructor.
            this.PerformanceStopWatch = Stopwatch.StartNew();

            // Key written both into FAIL replies and into the event-log entry, so a reply can be
            // matched to its log: a 14-digit local timestamp, a hyphen, then a new GUID.
            this.RequestGuid = DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid();

            // Settings are loaded anew for every page instance; the ApiWebAppSettings constructor
            // reads them from the config web application and throws ApiWebAppException on failure,
            // so page construction fails with it.
            this.WebAppSettings = new ApiWebAppSettings();
        }


        //
        // Properties
        //

        private string RequestGuid { get; set; }
        protected ApiWebAppSettings WebAppSettings { get; set; }
        private Stopwatch PerformanceStopWatch { get; set; }
        /// <summary>
        /// Set only by ErrorAction; stays null on success, and WriteRequestProcessLog then skips
        /// the stack trace and developer message.
        /// </summary>
        private Exception PageException { get; set; }
        /// <summary>
        /// Logged as RequestPage; nothing in this class assigns it, so unless a subclass sets it
        /// the log shows an empty value.
        /// </summary>
        protected string PageName { get; set; }


        //
        // Override Methods
        //

        protected override XmlDocument Process()
        {
            XmlDocument responseXmlDocument = null;

            // The UserNotifiableException clause must stay before the general one: a notifiable
            // cause is rewrapped under a fixed policy message, every other exception becomes
            // ApiWebAppPageException, so only these two types leave Process.
            try
            {
                responseXmlDocument = DoWork();
            }
            catch (UserNotifiableException userNotifiableEx)
            {
                throw new UserNotifiableException("정책에 의해 요청을 처리하지 못했습니다.", userNotifiableEx);
            }
            catch (Exception ex)
            {
                throw new ApiWebAppPageException("요청을 처리하는 도중 예상하지 못한 예외가 발생 했습니다.", ex);
            }

            return responseXmlDocument;
        }


        /// <summary>
        /// Records the exception for the debug section of the log, then builds a FAIL reply whose
        /// MSG is a fixed text, the messages ExceptionLib.GetAllMessage returns when given
        /// UserNotifiableException as its type argument, and the request key, each of the last two
        /// in parentheses.
        /// </summary>
        protected override XmlDocument ErrorAction(Exception ex)
        {
            this.PageException = ex;

            string errorMessage = ExceptionLib.GetAllMessage(ex, typeof(UserNotifiableException));

            var returnMessage = "요청을 처리 할 수 없습니다.";
            returnMessage += "(정보:" + errorMessage + ")";
            returnMessage += "(요청유일키:" + RequestGuid + ")";

            return new ReturnXml(ApiReturnResult.FAIL, returnMessage).ToXmlDocument();
        }

        protected override void WriteResponseXml(XmlDocument xmlDocument)
        {
            // Stopped before logging so the measured time excludes building the log entry and
            // writing the body.
            this.PerformanceStopWatch.Stop();

            // Logging comes before the body is written, so if EventLog.WriteEntry throws, nothing
            // has been sent yet.
            WriteRequestProcessLog(xmlDocument);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The document is serialized to an indented UTF-8 byte stream and then decoded
                // back into a string for Response.Write.
                var settings = new XmlWriterSettings { Encoding = System.Text.Encoding.GetEncoding("UTF-8"), Indent = true };
                using (XmlWriter writer = XmlWriter.Create(memoryStream, settings))
                {
                    xmlDocument.WriteContentTo(writer);
                    // Closing the writer flushes its buffer into the stream; ToArray below would
                    // otherwise miss the tail of the XML.
                    writer.Close();
                }

                System.Web.HttpContext.Current.Response.Write(System.Text.Encoding.UTF8.GetString(memoryStream.ToArray()));
            }

        }


        //
        // Protected Abstract Methods
        //

        protected abstract XmlDocument DoWork();

        //
        // Methods
        //

        private void WriteRequestProcessLog(XmlDocument responseXml)
        {
            // Builds one text entry in sections: request key, page name, masked query, form and
            // server variables, reply state and full reply XML, settings with passwords masked,
            // then debug and performance sections as the three EventLogInclude flags allow.
            StringBuilder logStrBuilder = new StringBuilder();

            logStrBuilder.Append("RequestGUID: " + RequestGuid + "\n");
            logStrBuilder.Append("\n");

            logStrBuilder.Append("RequestInformation: \n");
            logStrBuilder.Append(" - RequestPage: " + PageName + "\n");
            logStrBuilder.Append(" - GetVariables(QueryStrings): " + MaskPassword(base.Request.QueryString) + "\n");
            logStrBuilder.Append(" - PostVariables(Form): " + MaskPassword(base.Request.Form) + "\n");
            logStrBuilder.Append(" - ServerVariables: " + MaskServerVariables(base.Request.ServerVariables) + "\n");
            logStrBuilder.Append("\n");

            logStrBuilder.Append("ResponseInformation: \n");
            // Needs an AlriLia root with a RET child, the layout ReturnXml builds; a reply lacking
            // either element makes Element return null and this line throw.
            logStrBuilder.Append(" - ReturnState: " + XmlLib.ConvertToXDocument(responseXml)
                .Element("AlriLia").Element("RET").Value + "\n");
            logStrBuilder.Append(" - ResponseXml: " + responseXml.OuterXml + "\n");
            logStrBuilder.Append("\n");

            logStrBuilder.Append("Settings: \n");
            if (WebAppSettings.EventLogIncludeSettingInfo)
            {
                foreach (var setting in WebAppSettings.GetSettingAsStringDictionary())
                {
                    // Keys ending in Pwd are masked, which covers SmtpUserPwd and MasterDbPwd from
                    // GetSettingAsStringDictionary; a new password setting needs a key with that
                    // ending to be masked too.
                    string settingValue = setting.Key.EndsWith("Pwd") ? MaskedValue : setting.Value;
                    logStrBuilder.Append(" - " + setting.Key + ": " + settingValue + "\n");
                }
            }
            else
            {
                logStrBuilder.Append(" - EventLogIncludeSettingInfo: false\n");
            }
            logStrBuilder.Append("\n");

            if (WebAppSettings.EventLogIncludeDebugInfo)
            {
                logStrBuilder.Append("Debug: \n");

                if (PageException != null)
                {
                    logStrBuilder.Append(" - StackTrace: \n");
                    logStrBuilder.Append("===============================================\n");
                    logStrBuilder.Append(ExceptionLib.GetAllStackTrace(PageException) + "\n");
                    logStrBuilder.Append("===============================================\n");

                    logStrBuilder.Append(" - ForDeveloperMessage: \n");
                    logStrBuilder.Append("===============================================\n");
                    logStrBuilder.Append(ExceptionLib.GetAllMessage(PageException) + "\n");
                    logStrBuilder.Append("===============================================\n");
                }

                logStrBuilder.Append("\n");
            }

            if (WebAppSettings.EventLogIncludePerformanceInfo)
            {
                logStrBuilder.Append("Performance: \n");

                // Normally already stopped by WriteResponseXml; the check keeps the reading fixed
                // if this method runs while the watch is still going.
                if (this.PerformanceStopWatch.IsRunning)
                    this.PerformanceStopWatch.Stop();
                logStrBuilder.Append(" - ElapsedTime: " + PerformanceStopWatch.ElapsedMilliseconds + "ms\n");

                logStrBuilder.Append("\n");
            }

            string logMessage = logStrBuilder.ToString();

            // Windows Event Log 에 이벤트를 쓰려면 4만바이트 이상의 크기(긴 문자열) 이어서는 안된다.
            // 4만바이트 이상의 크기(긴 문자열) 인 경우, 적당히 20,000 자 이내에서 잘라준다.
            if (logMessage.Length > 20000)
                logMessage = logMessage.Substring(0, 20000);

            // log 응용프로그램에 출력
            EventLog.WriteEntry(WebAppSettings.EventLogSourceName, logMessage);
        }

        /// <summary>
        /// Request.QueryString and Request.Form render as query-string text, which ParseQueryString
        /// turns into a new collection, so the request's own values stay unchanged;
        /// mode=a&amp;mng_pwd=xyz is logged as mode=a&amp;mng_pwd=****. Only that one parameter
        /// name is masked.
        /// </summary>
        private static string MaskPassword(NameValueCollection variables)
        {
            NameValueCollection maskedVariables = HttpUtility.ParseQueryString(variables.ToString());
            if (maskedVariables[PasswordParamName] != null)
                maskedVariables[PasswordParamName] = MaskedValue;
            return maskedVariables.ToString();
        }

        private static string MaskServerVariables(NameValueCollection variables)
        {
            // ParseQueryString on an empty string gives an empty collection whose ToString emits
            // URL-encoded key=value pairs joined by &, so this line has the same form as the query
            // and form lines.
            NameValueCollection maskedVariables = HttpUtility.ParseQueryString(string.Empty);
            foreach (string key in variables.AllKeys)
            {
                bool sensitive = Array.Exists(SensitiveServerVariableNames,
                    name => string.Equals(name, key, StringComparison.OrdinalIgnoreCase));
                // Masked variables keep their key, so the log still shows that they were present.
                maskedVariables[key] = sensitive ? MaskedValue : variables[key];
            }
            return maskedVariables.ToString();
        }

        /// <summary>
        /// Validates the request parameters for the given mode against the spec XML named in
        /// settings; invalid input surfaces as UserNotifiableException, other failures as
        /// ApiWebAppPageException.
        /// </summary>
        protected ReqParamWrapper GetRequestParamWrapper(string modeName)
        {
            return new ReqParamWrapper(modeName, RequestParams, WebAppSettings.RequestParamSpecXmlFilePath);
        }

        protected AlriLiaSystem GetAlriLiaSystem()
        {
            AlriLiaSystem alriLiaSystem = null;

            try
            {
                // The port string was checked as an integer when settings loaded, so int.Parse
                // here is expected to succeed; any failure, including one inside the AlriLiaSystem
                // constructor, is wrapped in ApiWebAppPageException.
                DbConnData dbConnData = new DbConnData
                {
                    Host = WebAppSettings.MasterDbHost,
                    Port = int.Parse(WebAppSettings.MasterDbPort),
                    LoginUser = WebAppSettings.MasterDbUser,
                    LoginPwd = WebAppSettings.MasterDbPwd,
                    DbName = WebAppSettings.MasterDbName
                };

                alriLiaSystem = new AlriLiaSystem(dbConnData);
            }
            catch (Exception ex)
            {
                throw new ApiWebAppPageException(
                    "새 다이렉트빌 시스템 인스턴스를 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return alriLiaSystem;
        }
    }


    /// <summary>
    /// Root of the API's own exceptions; Process, the settings loader and the reply builders wrap
    /// failures in it or in its two subclasses.
    /// </summary>
    public class ApiWebAppException : ApplicationException
    {
        #region Constructors

        public ApiWebAppException() { }
        public ApiWebAppException(string message) : base(message) { }
        public ApiWebAppException(string message, Exception innerException) : base(message, innerException) { }

        #endregion
    }

    public class ApiWebAppPageException : ApiWebAppException
    {
        #region Constructors

        public ApiWebAppPageException() { }
        public ApiWebAppPageException(string message) : base(message) { }
        public ApiWebAppPageException(string message, Exception innerException) : base(message, innerException) { }

        #endregion
    }

    /// <summary>
    /// Marks failures caused by policy or bad input; Process keeps this type when rewrapping, and
    /// ErrorAction passes this type to ExceptionLib.GetAllMessage.
    /// </summary>
    public class UserNotifiableException : ApiWebAppException
    {
        #region Constructors

        public UserNotifiableException() { }
        public UserNotifiableException(string message) : base(message) { }
        public UserNotifiableException(string message, Exception innerException) : base(message, innerException) { }

        #endregion
    }


    /// <summary>
    /// Validates request parameters for one mode and then exposes five known ones; a parameter
    /// absent from the collection reads as null, since NameValueCollection.Get returns null for a
    /// missing key.
    /// </summary>
    public class ReqParamWrapper
    {
        #region Private Constants

        private static class ReqParamNames
        {
            internal const string Mode = "mode";
            internal const string SinchNo = "sinch_no";
            internal const string SaupNo = "saup_no";
            internal const string MngId = "mng_id";
            internal const string MngPwd = "mng_pwd";
        }

        #endregion


        //
        // Constructor
        //

        public ReqParamWrapper(string modeName, NameValueCollection reqParamCollection, string reqParamSpecXmlFilePath)
        {
            try
            {
                // Validation runs before any value is read, so the properties are filled only for
                // a collection that passed the spec for this mode.
                ReqParamValidator reqParamValidator = new ReqParamValidator(reqParamSpecXmlFilePath);
                reqParamValidator.Validate(modeName, reqParamCollection);

                this.Mode = reqParamCollection.Get(ReqParamNames.Mode);
                this.SinchNo = reqParamCollection.Get(ReqParamNames.SinchNo);
                this.SaupNo = reqParamCollection.Get(ReqParamNames.SaupNo);
                this.MngId = reqParamCollection.Get(ReqParamNames.MngId);
                this.MngPwd = reqParamCollection.Get(ReqParamNames.MngPwd);
            }
            catch (ReqParamInvalidException rpiex)
            {
                // Thrown from inside a catch clause, so the general clause below does not catch it
                // again; it reaches Process still typed as UserNotifiableException.
                throw new UserNotifiableException("요청 파라미터가 유효하지 않습니다. > " + rpiex.Message, rpiex);
            }
            catch (Exception ex)
            {
                throw new ApiWebAppPageException(
                    "요청 파라미터 래퍼 인스턴스를 초기화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
        }


        //
        // Internal Properties
        //

        internal string Mode { get; private set; }
        internal string SinchNo { get; private set; }
        internal string SaupNo { get; private set; }
        internal string MngId { get; private set; }
        internal string MngPwd { get; private set; }
    }
}
