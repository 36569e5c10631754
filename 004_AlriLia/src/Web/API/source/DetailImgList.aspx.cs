/*
 * Page class whose Page_Load does nothing, so it adds no logic beyond what basePage provides.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
  public partial class DetailImgList : basePage
  {
    protected void Page_Load(object sender, System.EventArgs e)
    {

    }
  }
}
