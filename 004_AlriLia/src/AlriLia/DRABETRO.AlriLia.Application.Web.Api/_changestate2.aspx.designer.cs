namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class ChangeState2
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmchg;

        protected global::System.Web.UI.HtmlControls.HtmlImage imgTitle;

        protected global::System.Web.UI.HtmlControls.HtmlTextArea txtComment;

        protected global::System.Web.UI.WebControls.ImageButton btnOk;

        protected global::System.Web.UI.HtmlControls.HtmlImage btnCancel;

        protected global::System.Web.UI.HtmlControls.HtmlImage btnClose;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden c_mode;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden c_reload;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden doc_state;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden read_state;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden proc_state;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden acckey;
    }
}
