<%@ Page Language="C#" %>
<%@ Import Namespace="Sellafen.Web.Controls.Upload" %>
<script runat="server">
// Reads the files without SaveAs: AspnetUpload_Unload must remove the temp files.
void Page_Load(object sender, EventArgs e)
{
    string temp = Server.MapPath("~/uploads/first");
    System.IO.Directory.CreateDirectory(temp);
    new AspnetUpload().UploadFolder = temp;
    if (IsPostBack)
        Response.Write("First: " + AspnetUpload.GetUploadFile("file1").FileName + " of " + AspnetUpload.GetUploadFiles("file1").Count + ";");
}
</script>
<html><body><form runat="server"><input type="file" name="file1" /></form></body></html>
