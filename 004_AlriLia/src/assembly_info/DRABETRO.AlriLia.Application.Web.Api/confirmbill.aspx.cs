/*
 * Code-behind that, only when the ServiceDomain setting equals one of two fixed host names, makes
 * the pop_banner image open a promotion page in a new window when clicked.
 */
using System;
using System.Web.UI.HtmlControls;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class ConfirmBill : basePage
    {
        protected HtmlImage pop_banner;

        protected void Page_Load(object sender, EventArgs e)
        {
            var serviceDomain = Settings.ServiceDomain;
            if (serviceDomain == "v3.billing.example" || serviceDomain == "dev.billing.example")
            {
                var click_url =
                    "http://promo.example/event/office365_promotion.html?utm_source=alrilia&utm_medium=bill_banner&utm_campaign=office365_bill_banner";
                // Returning false cancels the click's default action, so only the new window
                // opens.
                pop_banner.Attributes.Add("onclick", "window.open('" + click_url + "'); return false;");
            }
        }
    }
}
