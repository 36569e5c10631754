<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.ChangeState2" %>
<html>
<body>
<form id="frmchg" runat="server">
<img id="imgTitle" runat="server" alt="" />
<textarea id="txtComment" runat="server" rows="5" cols="50"></textarea>
<asp:ImageButton ID="btnOk" runat="server" ImageUrl="images/btn_ok.gif" OnClick="btnOk_Click" />
<img id="btnCancel" runat="server" alt="" src="images/btn_cancel.gif" />
<img id="btnClose" runat="server" alt="" src="images/btn_close.gif" />
<input type="hidden" id="c_mode" runat="server" />
<input type="hidden" id="c_reload" runat="server" />
<input type="hidden" id="doc_state" runat="server" />
<input type="hidden" id="read_state" runat="server" />
<input type="hidden" id="proc_state" runat="server" />
<input type="hidden" id="acckey" runat="server" />
</form>
</body>
</html>
