<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.ChangeState" %>
<html>
<body>
<form id="frmchg" runat="server">
<textarea id="c_comment" runat="server" rows="5" cols="50"></textarea>
<input type="hidden" id="svcno" runat="server" />
<input type="hidden" id="dockey" runat="server" />
<input type="hidden" id="subkey" runat="server" />
<input type="hidden" id="svckey" runat="server" />
<input type="hidden" id="buy_gubn" runat="server" />
<input type="hidden" id="c_mode" runat="server" />
<input type="hidden" id="c_reload" runat="server" />
</form>
</body>
</html>
