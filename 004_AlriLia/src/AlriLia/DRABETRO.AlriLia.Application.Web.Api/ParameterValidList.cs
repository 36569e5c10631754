/*
 * Pairs a request parameter name with the message to send back when that parameter is missing;
 * basePage.ProcParameterVaild walks a list of these.
 */
using System.Web;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class ParameterValidList
    {
        public string ParameterName { get; set; }
        public string ValidMessage { get; set; }

        public ParameterValidList(string parameterName, string validMessaage)
        {
            this.ParameterName = parameterName;
            this.ValidMessage = validMessaage;
        }
    }
}
