<%@ Page Language="C#" %>
<%@ Import Namespace="Sellafen.Web.Controls.Upload" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    new Progress(Request["UploadID"]).Abort();
}
</script>
