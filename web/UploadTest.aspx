<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.UploadTest" %>
<html>
<head><title>_stamp</title></head>
<body>
<form id="form1" runat="server" action="_stamp.aspx" method="post" enctype="multipart/form-data">
sinch_no <input type="text" name="sinch_no" /> svc_key <input type="text" name="svc_key" /> gourl <input type="text" name="gourl" />
<asp:FileUpload ID="stamp" runat="server" />
<input type="submit" value="upload" />
</form>
</body>
</html>
