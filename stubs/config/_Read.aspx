<%-- 대리(stand-in): 제작사의 설정 웹앱(Config)의 _Read.aspx 를 대신한다.
     같은 폴더의 ConfigItems.txt 에서 설정항목을 읽어 <AlriLiaConfig> XML 로 응답한다. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Xml.Linq" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string checkoutDir = Path.GetFullPath(Path.Combine(Request.PhysicalApplicationPath, "../.."));
        XElement items = new XElement("ConfigItems");
        int sequence = 0;

        foreach (string line in File.ReadAllLines(Path.Combine(Request.PhysicalApplicationPath, "ConfigItems.txt")))
        {
            if (line.Trim() == "" || line.StartsWith("#")) continue;

            int eq = line.IndexOf('=');
            string name = line.Substring(0, eq).Trim();
            string value = line.Substring(eq + 1).Trim();
            if (name == "HomeDirectory") value = Path.GetFullPath(Path.Combine(checkoutDir, value)).TrimEnd('/');

            items.Add(new XElement("ConfigItem",
                new XAttribute("Name", name),
                new XAttribute("DisplaySequence", ++sequence),
                new XElement("DisplayName", name),
                new XElement("Description", name),
                new XElement("Value", value)));
        }

        XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
            new XElement("AlriLiaConfig", new XElement("RET", "OK"), new XElement("MSG", ""), items));

        Response.ContentType = "text/xml";
        Response.Write(doc.Declaration + "\n" + doc.Root.ToString());
    }
</script>
