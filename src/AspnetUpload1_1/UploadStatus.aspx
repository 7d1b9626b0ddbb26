<%@ Page Language="C#" %>
<%@ Import Namespace="Sellafen.Web.Controls.Upload" %>
<script runat="server">
// The progress window that RegisterProgressBar opens: reloads itself until the upload is Completed or in Error.
Progress progress;

void Page_Load(object sender, EventArgs e)
{
    progress = new Progress(Request["UploadID"]);
    if (progress.UploadStatus != Progress.UploadStatusEnum.Completed && progress.UploadStatus != Progress.UploadStatusEnum.Error)
        Response.AppendHeader("Refresh", "1");
}
</script>
<html>
<head><title>Upload status</title></head>
<body>
<p>Status: <%= progress.UploadStatus %></p>
<p>Percent: <%= progress.Percent %> %</p>
<p>Received: <%= progress.GetFormatString(progress.ReceivedLength) %> of <%= progress.GetFormatString(progress.TotalLength) %></p>
<p>Speed: <%= progress.GetFormatString(progress.Speed) %>/s</p>
<p>Time left: <%= progress.LeftTime %></p>
<p>File: <%= Server.HtmlEncode(progress.FileName) %> (<%= progress.FileCount %> files)</p>
</body>
</html>
