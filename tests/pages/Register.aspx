<%@ Page Language="C#" %>
<%@ Import Namespace="Sellafen.Web.Controls.Upload" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    AspnetUpload upload = new AspnetUpload();
    try { Response.Write(upload.UploadID); }
    catch (NullReferenceException ex) { Response.Write("Before: " + ex.Message + ";"); }
    upload.RegisterProgressBar("custom.aspx", UrlButton);
    upload.RegisterProgressBar("custom.aspx", UrlLink);
    upload.RegisterProgressBar("custom.aspx", UrlImage);
    upload.RegisterProgressBar("custom.aspx", CheckButton, "check");
    upload.RegisterProgressBar("custom.aspx", CheckLink, "check");
    upload.RegisterProgressBar("custom.aspx", CheckImage, "check");
    upload.RegisterModelessProgressBar(Modeless);
}
</script>
<html><body><form runat="server">
<asp:Button ID="UrlButton" runat="server" /><asp:LinkButton ID="UrlLink" runat="server" /><asp:ImageButton ID="UrlImage" runat="server" />
<asp:Button ID="CheckButton" runat="server" /><asp:LinkButton ID="CheckLink" runat="server" /><asp:ImageButton ID="CheckImage" runat="server" />
<asp:Button ID="Modeless" runat="server" />
</form></body></html>
