/*
 * Code-behind for a print page whose load handler is empty, so this class adds no behavior beyond
 * System.Web.UI.Page.
 */
using System;
using System.Web;
using DRABETRO.AlriLia.ClassLibrary;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class PrintDoc : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
