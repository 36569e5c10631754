/*
 * Loads the API web application's settings from a separate config web application and exposes them
 * as strings plus three event-log flags. The constructor first derives the config application's
 * URL from the current request's scheme, local address and port, reads every item through
 * ConfigApiWrapper, and throws if the read reports FAIL. It then copies items by name, checks that
 * the port is an integer and the three flags are booleans before parsing them, and joins directory
 * items into file-system paths. Every failure leaves the constructor as ApiWebAppException.
 * GetSettingAsStringDictionary supplies the subset that ApiWebAppPage logs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.Application.Web.Api.Properties;
using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.AlriLia.ClassLibrary.Config;
using DRABETRO.AlriLia.ClassLibrary.ConfigWebAppWrapper;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class ApiWebAppSettings
    {
        /// <summary>
        /// Names used to fetch each config item; they must match the item names held by the config
        /// web application, since every value is looked up by this string.
        /// </summary>
        internal static class ConfigItemNames
        {
            internal const string SmtpHost = "ApiSmtpHost";
            internal const string SmtpUserName = "ApiSmtpUser";
            internal const string SmtpUserPwd = "ApiSmtpPwd";
            internal const string MasterDbHost = "ApiMasterDbHost";
            internal const string MasterDbPort = "ApiMasterDbPort";
            internal const string MasterDbUser = "ApiMasterDbUser";
            internal const string MasterDbPwd = "ApiMasterDbPwd";
            internal const string MasterDbName = "ApiMasterDbName";
            internal const string ServiceDomain = "ServiceDomain";
            internal const string HomeDirectory = "HomeDirectory";
            internal const string IsWritingEventLog = "ApiWriteEventLog";
            internal const string NtsId = "NtsId";
            internal const string NtsAgentUrl = "NtsAgentUrl";
            internal const string MailAgentUrl = "MailAgentUrl";
            internal const string WebUiSiteIp = "WebServerIpAddress";
            internal const string DbCommandTimeout = "ApiMasterDbTimeout";
            internal const string UserDbTimeout = "ApiUserDbTimeout";
            internal const string DbSelectId = "ApiDbSelectOnlyId";
            internal const string DbSelectYn = "ApiDbSelectOnlyYn";

            internal const string ApiWebAppName = "ApiWebAppName";

            internal const string ApiHomeDir = "ApiHomeDir";
            internal const string MailTemplateDir = "ApiMailTemplateDir";
            internal const string SqlScriptDirectory = "ApiSqlScriptDir";
            internal const string XmlDirectory = "ApiXmlDir";
            internal const string ReqParamSpecXmlFileName = "ApiReqParamSpecXmlFileName";
            internal const string TempImageDirectory = "ApiTmpImgDir";
            internal const string NtsAgentTaxinvoiceCommand = "NtsAgentTaxInvoiceCmd";
            internal const string LogDirectory = "ApiLogDir";
            internal const string CreateUserTableScriptFileName = "ApiCreateTableScriptFileName";

            internal const string EventLogSourceName = "ApiEvtLogSourceName";
            internal const string EventLogIncludeSettingInfo = "ApiEvtLogInclSettingInfo";
            internal const string EventLogIncludeDebugInfo = "ApiEvtLogInclDebugInfo";
            internal const string EventLogIncludePerformanceInfo = "ApiEvtLogInclPerfInfo";

            internal const string PageTitleText = "ApiPageTitleText";
        }

        //
        // Constructor
        //

        public ApiWebAppSettings()
        {
            try
            {
                // configWebApp 을 가져온다.
                string configWebAppUrl = GetConfigWebAppUrl();

                // config 웹 응용프로그램으로부터, config 요청의 처리 결과를 읽어온다.
                ConfigApiWrapper configApiWrapper = new ConfigApiWrapper(configWebAppUrl);
                // Every item arrives in one call; the code below only picks items out of this
                // result by name.
                ReadApiResult readResult = configApiWrapper.ReadAllWithoutMasterKey();

                // config 요청이 정상 처리되지 않았을 경우, 예외를 throw 한다.
                if (readResult.ReturnState == ApiReturnState.FAIL)
                    throw new ApiWebAppException("Config 웹 응용프로그램으로부터 설정을 읽어오는데 실패 했습니다. " +
                        "내부 오류 메시지:(" + readResult.Message + ")");

                // 읽어온 설정 항목들에 설정 값을 설정한다.
                ConfigItemCollection configItems = readResult.ConfigItems;

                // The SMTP and master database values are stored exactly as read, without Trim,
                // unlike most items further down.
                this.SmtpHost = configItems.Get(ConfigItemNames.SmtpHost).Value;
                this.SmtpUserName = configItems.Get(ConfigItemNames.SmtpUserName).Value;
                this.SmtpUserPwd = configItems.Get(ConfigItemNames.SmtpUserPwd).Value;
                this.MasterDbHost = configItems.Get(ConfigItemNames.MasterDbHost).Value;

                // Checked before storing so that GetAlriLiaSystem can later run int.Parse on this
                // string; the error message carries the rejected value.
                if (!configItems.Get(ConfigItemNames.MasterDbPort).Value.IsParsableToInt())
                {
                    throw new ConfigItemValueNotAcceptableException(
                        string.Format("{0} 항목에 허용되지 않는 값이 지정되어 있습니다.(해당 항목의 현재 값: {1})",
                            ConfigItemNames.MasterDbPort, configItems.Get(ConfigItemNames.MasterDbPort).Value));
                }
                this.MasterDbPort = configItems.Get(ConfigItemNames.MasterDbPort).Value;

                this.MasterDbUser = configItems.Get(ConfigItemNames.MasterDbUser).Value;
                this.MasterDbPwd = configItems.Get(ConfigItemNames.MasterDbPwd).Value;
                this.MasterDbName = configItems.Get(ConfigItemNames.MasterDbName).Value;
                this.SiteUrl = "http://" + configItems.Get(ConfigItemNames.ServiceDomain).Value.Trim();
                this.SiteUrl += "/" + configItems.Get(ConfigItemNames.ApiWebAppName).Value.Trim();
                // Paths are joined with backslashes in the order HomeDirectory, ApiHomeDir,
                // sub-directory; items C:\home, api and mail give C:\home\api\mail.
                this.MailTemplatePath = configItems.Get(ConfigItemNames.HomeDirectory).Value.Trim();
                this.MailTemplatePath += @"\" + configItems.Get(ConfigItemNames.ApiHomeDir).Value.Trim();
                this.MailTemplatePath += @"\" + configItems.Get(ConfigItemNames.MailTemplateDir).Value.Trim();

                // DB 생성 관련                
                this.CreateTableScriptFile = configItems.Get(ConfigItemNames.HomeDirectory).Value.Trim();
                // Unlike the other paths this one ends in a file name: home, API directory, SQL
                // script directory, then the table-creation script file.
                this.CreateTableScriptFile += @"\" + configItems.Get(ConfigItemNames.ApiHomeDir).Value.Trim();
                this.CreateTableScriptFile += @"\" + configItems.Get(ConfigItemNames.SqlScriptDirectory).Value.Trim();
                this.CreateTableScriptFile += @"\" + configItems.Get(ConfigItemNames.CreateUserTableScriptFileName).Value.Trim();

                // Same directory as the table script above, without the file name.
                this.SpScriptFilePath = configItems.Get(ConfigItemNames.HomeDirectory).Value.Trim();
                this.SpScriptFilePath += @"\" + configItems.Get(ConfigItemNames.ApiHomeDir).Value.Trim();
                this.SpScriptFilePath += @"\" + configItems.Get(ConfigItemNames.SqlScriptDirectory).Value.Trim();

                this.LogFilePath = configItems.Get(ConfigItemNames.HomeDirectory).Value.Trim();
                this.LogFilePath += @"\" + configItems.Get(ConfigItemNames.ApiHomeDir).Value.Trim();
                this.LogFilePath += @"\" + configItems.Get(ConfigItemNames.LogDirectory).Value.Trim();
                // Kept as a trimmed string; no boolean check is made for this item, unlike the
                // three EventLogInclude flags.
                this.IsWritingEventLog = configItems.Get(ConfigItemNames.IsWritingEventLog).Value.Trim();

                // api param section
                this.NtsId = configItems.Get(ConfigItemNames.NtsId).Value.Trim();
                this.NtsAgentUrl = configItems.Get(ConfigItemNames.NtsAgentUrl).Value.Trim();
                // The command item is appended with no separator, so any slash or query delimiter
                // must already be part of one of the two values.
                this.NtsAgentUrl += configItems.Get(ConfigItemNames.NtsAgentTaxinvoiceCommand).Value.Trim();
                this.MailAgentUrl = configItems.Get(ConfigItemNames.MailAgentUrl).Value.Trim();
                this.WebUiIp = configItems.Get(ConfigItemNames.WebUiSiteIp).Value.Trim();
                this.DbCommandTimeout = configItems.Get(ConfigItemNames.DbCommandTimeout).Value.Trim();
                this.UserDbTimeout = configItems.Get(ConfigItemNames.UserDbTimeout).Value.Trim();
                this.DbSelectId = configItems.Get(ConfigItemNames.DbSelectId).Value.Trim();
                this.DbSelectYn = configItems.Get(ConfigItemNames.DbSelectYn).Value.Trim();

                this.TaxTmpImgPath = configItems.Get(ConfigItemNames.HomeDirectory).Value.Trim();
                this.TaxTmpImgPath += @"\" + configItems.Get(ConfigItemNames.ApiHomeDir).Value.Trim();
                // The only path built here that ends with a backslash, so a file name can be
                // appended directly.
                this.TaxTmpImgPath += @"\" + configItems.Get(ConfigItemNames.TempImageDirectory).Value.Trim() + "\\";
                this.ServiceDomain = configItems.Get(ConfigItemNames.ServiceDomain).Value.Trim();

                // event log writer
                this.EventLogSourceName = configItems.Get(ConfigItemNames.EventLogSourceName).Value.Trim();

                // Each flag is checked with IsParsableToBool before bool.Parse, so a bad value
                // raises ConfigItemValueNotAcceptableException naming the item and its value
                // rather than a bare FormatException.
                if (!configItems.Get(ConfigItemNames.EventLogIncludeSettingInfo).Value.IsParsableToBool())
                {
                    throw new ConfigItemValueNotAcceptableException(
                        string.Format("{0} 항목에 허용되지 않는 값이 지정되어 있습니다.(해당 항목의 현재 값: {1})",
                            ConfigItemNames.EventLogIncludeSettingInfo, configItems.Get(ConfigItemNames.EventLogIncludeSettingInfo).Value));
                }
                this.EventLogIncludeSettingInfo =
                    bool.Parse(configItems.Get(ConfigItemNames.EventLogIncludeSettingInfo).Value);

                if (!configItems.Get(ConfigItemNames.EventLogIncludeDebugInfo).Value.IsParsableToBool())
                {
                    throw new ConfigItemValueNotAcceptableException(
                        string.Format("{0} 항목에 허용되지 않는 값이 지정되어 있습니다.(해당 항목의 현재 값: {1})",
                            ConfigItemNames.EventLogIncludeDebugInfo, configItems.Get(ConfigItemNames.EventLogIncludeDebugInfo).Value));
                }
                this.EventLogIncludeDebugInfo =
                    bool.Parse(configItems.Get(ConfigItemNames.EventLogIncludeDebugInfo).Value);

                if (!configItems.Get(ConfigItemNames.EventLogIncludePerformanceInfo).Value.IsParsableToBool())
                {
                    throw new ConfigItemValueNotAcceptableException(
                        string.Format("{0} 항목에 허용되지 않는 값이 지정되어 있습니다.(해당 항목의 현재 값: {1})",
                            ConfigItemNames.EventLogIncludePerformanceInfo, configItems.Get(ConfigItemNames.EventLogIncludePerformanceInfo).Value));
                }
                this.EventLogIncludePerformanceInfo =
                    bool.Parse(configItems.Get(ConfigItemNames.EventLogIncludePerformanceInfo).Value);

                // Rooted at the application's base directory rather than HomeDirectory, with no
                // separator inserted after BaseDirectory; ApiWebAppPage hands this path to
                // ReqParamValidator through ReqParamWrapper.
                this.RequestParamSpecXmlFilePath =
                    AppDomain.CurrentDomain.BaseDirectory + configItems.Get(ConfigItemNames.XmlDirectory).Value.Trim()
                    + @"\" + configItems.Get(ConfigItemNames.ReqParamSpecXmlFileName).Value.Trim();

                this.PageTitleText = configItems.Get(ConfigItemNames.PageTitleText).Value.Trim();
            }
            catch (ConfigException cex)
            {
                // Three clauses map failures: ConfigException gets a config-related message,
                // ApiWebAppException (including the FAIL result above) is wrapped with an
                // internal-error message, and anything else, such as Trim on a null Value, is
                // reported as unexpected; callers only ever see ApiWebAppException.
                throw new ApiWebAppException(
                    "API 웹 응용프로그램 설정을 초기화 하는 도중 " +
                    "다이렉트빌 설정과 관련한 오류가 발생하는 예외가 throw 되었습니다.", cex);
            }
            catch (ApiWebAppException apiEx)
            {
                throw new ApiWebAppException("API 웹 응용프로그램 설정을 초기화 하는 도중 내부 오류가 발생하는 예외가 throw 되었습니다.", apiEx);
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException(
                    "API 웹 응용프로그램 설정을 초기화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
        }

        //
        // Public Properties
        //

        public string SmtpHost { get; private set; }
        public string SmtpUserName { get; private set; }
        public string SmtpUserPwd { get; private set; }
        public string MasterDbHost { get; private set; }
        public string MasterDbPort { get; private set; }
        public string MasterDbUser { get; private set; }
        public string MasterDbPwd { get; private set; }
        public string MasterDbName { get; private set; }
        public string SiteUrl { get; private set; }
        public string MailTemplatePath { get; private set; }
        public string CreateTableScriptFile { get; private set; }
        public string SpScriptFilePath { get; private set; }
        public string LogFilePath { get; private set; }
        public string IsWritingEventLog { get; private set; }
        public string NtsId { get; private set; }
        public string NtsAgentUrl { get; private set; }
        public string MailAgentUrl { get; private set; }
        public string WebUiIp { get; private set; }
        public string DbCommandTimeout { get; private set; }
        public string UserDbTimeout { get; private set; }
        public string DbSelectId { get; private set; }
        public string DbSelectYn { get; private set; }
        public string TaxTmpImgPath { get; private set; }
        public string ServiceDomain { get; private set; }
        /// <summary>
        /// These six have public setters, unlike the properties above, so code holding the instance
        /// can change them after loading; ApiWebAppPage reads the event-log ones each time it
        /// writes a log entry.
        /// </summary>
        public string EventLogSourceName { get; set; }
        public bool EventLogIncludeSettingInfo { get; set; }
        public bool EventLogIncludeDebugInfo { get; set; }
        public bool EventLogIncludePerformanceInfo { get; set; }
        public string RequestParamSpecXmlFilePath { get; set; }
        public string PageTitleText { get; set; }


        //
        // Internal Method
        //

        internal Dictionary<string,string> GetSettingAsStringDictionary()
        {
            // Lists 24 settings for the Settings section of the request log, leaving out the
            // event-log items, RequestParamSpecXmlFilePath and PageTitleText. The logger masks
            // keys ending in Pwd, so a new password entry should keep that ending; a duplicate key
            // would make this initializer throw ArgumentException.
            return new Dictionary<string, string>
                       {
                           {"SmtpHost", this.SmtpHost},
                           {"SmtpUserName", this.SmtpUserName},
                           {"SmtpUserPwd", this.SmtpUserPwd},
                           {"MasterDbHost", this.MasterDbHost},
                           {"MasterDbPort", this.MasterDbPort.ToString()},
                           {"MasterDbUser", this.MasterDbUser},
                           {"MasterDbPwd", this.MasterDbPwd},
                           {"MasterDbName", this.MasterDbName},
                           {"SiteUrl", this.SiteUrl},
                           {"MailTemplatePath", this.MailTemplatePath},
                           {"CreateTableScriptFile", this.CreateTableScriptFile},
                           {"SpScriptFilePath", this.SpScriptFilePath},
                           {"LogFilePath", this.LogFilePath},
                           {"IsWritingEventLog", this.IsWritingEventLog},
                           {"NtsId", this.NtsId},
                           {"NtsAgentUrl", this.NtsAgentUrl},
                           {"MailAgentUrl", this.MailAgentUrl},
                           {"WebUiIp", this.WebUiIp},
                           {"DbCommandTimeout", this.DbCommandTimeout},
                           {"UserDbTimeout", this.UserDbTimeout},
                           {"DbSelectId", this.DbSelectId},
                           {"DbSelectYn", this.DbSelectYn},
                           {"TaxTmpImgPath", this.TaxTmpImgPath},
                           {"ServiceDomain", this.ServiceDomain}
                       };
        }

        //
        // Private Method
        //

        private string GetConfigWebAppUrl()
        {
            // Targets the config application on the same server that received this request, using
            // LOCAL_ADDR and SERVER_PORT rather than the request's host name; it reads
            // HttpContext.Current, so it only works while a request is being handled.
            string configWebAppUrl = null;

            try
            {
                StringBuilder url = new StringBuilder();

                url.Append(System.Web.HttpContext.Current.Request.Url.Scheme);
                url.Append(Uri.SchemeDelimiter);
                string localAddr = System.Web.HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"];
                url.Append(localAddr.Contains(":") ? "[" + localAddr + "]" : localAddr);

                url.Append(":" + System.Web.HttpContext.Current.Request.ServerVariables["SERVER_PORT"]);

                url.Append("/" + Settings.Default.ConfigAppName + "/");

                configWebAppUrl = url.ToString();
            }
            catch (Exception ex)
            {
                // A missing LOCAL_ADDR makes Contains throw and lands here; the constructor's
                // ApiWebAppException clause then wraps this exception once more.
                throw new ApiWebAppException(
                    "config 웹 응용프로그램 URL 을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return configWebAppUrl;
        }
    }
}
