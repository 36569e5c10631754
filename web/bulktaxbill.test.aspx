<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.BulkTaxBillTest" %>
<html>
<head id="Head1" runat="server"><title>_bulk_taxbill</title></head>
<body>
<form id="form1" runat="server" action="_bulk_taxbill.aspx" method="post" enctype="multipart/form-data">
sinch_no <input type="text" name="sinch_no" /> svc_key <input type="text" name="svc_key" /> gourl <input type="text" name="gourl" /> buy_gubn <input type="text" name="buy_gubn" />
<asp:FileUpload ID="file_bulk" runat="server" />
<input type="submit" value="upload" />
</form>
</body>
</html>
