<%@ Page Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="Sellafen.Web.Controls.Upload" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    string temp = Server.MapPath("~/uploads/temp");
    Directory.CreateDirectory(temp);
    AspnetUpload upload = new AspnetUpload();
    upload.UploadFolder = temp;
    upload.MaxRequestLength = 10240; // KB
    upload.RegisterProgressBar(UploadButton);
}

void UploadButton_Click(object sender, EventArgs e)
{
    string saved = Server.MapPath("~/uploads/saved");
    Result.Text = "Comment: " + Server.HtmlEncode(Comment.Text) + "<ul>";
    foreach (UploadFile file in AspnetUpload.GetUploadFiles("file1"))
    {
        Result.Text += "<li>" + Server.HtmlEncode(file.FileName) + " | " + file.ContentType + " | " + file.ContentLength + "</li>";
        file.SaveAs(Path.Combine(saved, Path.GetFileName(file.FileName)));
    }
    Result.Text += "</ul>";
}
</script>
<html>
<head><title>AspnetUpload example</title></head>
<body>
<form id="form1" runat="server">
  <p><input type="file" name="file1" /> <input type="file" name="file1" /></p>
  <p>Comment: <asp:TextBox ID="Comment" runat="server" /></p>
  <asp:Button ID="UploadButton" runat="server" Text="Upload" OnClick="UploadButton_Click" />
  <asp:Literal ID="Result" runat="server" />
</form>
</body>
</html>
