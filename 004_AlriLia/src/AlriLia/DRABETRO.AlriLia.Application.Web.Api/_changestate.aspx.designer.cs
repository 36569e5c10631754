namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class ChangeState
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmchg;

        protected global::System.Web.UI.HtmlControls.HtmlTextArea c_comment;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden svcno;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden dockey;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden subkey;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden svckey;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden buy_gubn;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden c_mode;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden c_reload;
    }
}
