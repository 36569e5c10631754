<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.BulkItemTest" %>
<html>
<head id="Head1" runat="server"><title>_bulk_item</title></head>
<body>
<form id="form1" runat="server" action="_bulk_item.aspx" method="post" enctype="multipart/form-data">
sinch_no <input type="text" name="sinch_no" /> svc_key <input type="text" name="svc_key" /> gourl <input type="text" name="gourl" />
<asp:FileUpload ID="file_bulk" runat="server" />
<input type="submit" value="upload" />
</form>
</body>
</html>
