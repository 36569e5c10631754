/*
 * Page code-behind deriving from basePage, with an empty Page_Load handler.
 */
using System;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class ConfirmBillR : basePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
