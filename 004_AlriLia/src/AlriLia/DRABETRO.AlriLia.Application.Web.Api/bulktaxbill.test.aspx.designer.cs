namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class BulkTaxBillTest
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.FileUpload file_bulk;
    }
}
