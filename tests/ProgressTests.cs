/*
 * Uploads 3 MB slowly while the status page is polled from other requests, aborts one upload from
 * a third request, and checks the onclick scripts that Register.aspx renders. SlowContent
 * throttles the body so that progress can be seen between chunks. SlowUpload reads the UploadID
 * from the page it posts back and runs Send on a background task, so the test thread stays free to
 * poll.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AspnetUpload.Tests
{
    [Collection("site")]
    public class ProgressTests
    {
        private readonly ExampleSite site;
        public ProgressTests(ExampleSite site) { this.site = site; }

        /// <summary>A body sent in 32 KB pieces, 40 ms apart.</summary>
        private class SlowContent : ByteArrayContent
        {
            private readonly byte[] data;
            public SlowContent(byte[] data) : base(data) { this.data = data; }

            /// <summary>
            /// Flushing after each piece sends it before the delay; 3145728 bytes make 96 pieces,
            /// so the body takes at least about 3.8 s.
            /// </summary>
            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                for (int at = 0; at < data.Length; at += 32768)
                {
                    await stream.WriteAsync(data, at, Math.Min(32768, data.Length - at));
                    await stream.FlushAsync();
                    await Task.Delay(40);
                }
            }
        }

        /// <summary>
        /// Finds the first tag with that id, then its onclick attribute, entity-decoded; it yields
        /// "" when either is missing.
        /// </summary>
        private static string Onclick(string html, string id) =>
            WebUtility.HtmlDecode(Regex.Match(Regex.Match(html, "<[^>]* id=\"" + id + "\"[^>]*>").Value, "onclick=\"([^\"]*)\"").Groups[1].Value);

        /// <summary>Starts a slow upload from the example page; returns its UploadID and the request.</summary>
        private Task<HttpResponseMessage> SlowUpload(string fileName, out string uploadID)
        {
            string html = site.Get("Default.aspx");
            uploadID = Regex.Match(html, "UploadID=([0-9a-f-]{36})").Groups[1].Value;
            // 3 * 1024 * 1024 zero bytes, the 3145728 that the result page must list.
            var parts = new[] { Part.File("file1", fileName, "application/octet-stream", new byte[3 * 1024 * 1024]) };
            return Task.Run(() => site.Send("Default.aspx", html, parts, bytes => new SlowContent(bytes)));
        }

        private string Status(string uploadID) => site.Get("AspnetUpload1_1/UploadStatus.aspx?UploadID=" + uploadID);

        /// <summary>
        /// int.Parse throws when the status text has no "Percent: n %".
        /// </summary>
        private static int Percent(string status) => int.Parse(Regex.Match(status, @"Percent: (\d+) %").Groups[1].Value);

        [Fact]
        public void StatusPageFollowsTheUploadUntilSaveAsCompletesIt()
        {
            Task<HttpResponseMessage> upload = SlowUpload("slow.bin", out string uploadID);
            var seen = new System.Collections.Generic.List<string>();
            // Polls every 300 ms until the response arrives; at least two Uploading snapshots are
            // required, so the percent can be compared first against last.
            while (!upload.IsCompleted)
            {
                seen.Add(Status(uploadID));
                Thread.Sleep(300);
            }
            Assert.Contains("<li>slow.bin | application/octet-stream | 3145728</li>", upload.Result.Content.ReadAsStringAsync().Result);

            string[] uploading = seen.Where(s => s.Contains("Status: Uploading")).ToArray();
            Assert.True(uploading.Length >= 2, string.Join("\n", seen));
            Assert.Contains("File: slow.bin (1 files)", uploading.Last());
            Assert.True(Percent(uploading.First()) < Percent(uploading.Last()));
            // The progress entry stays in application state after the request, so a later status
            // request still finds it complete.
            string done = Status(uploadID);
            Assert.Contains("Status: Completed", done);
            Assert.Contains("Percent: 100 %", done);
            Assert.Contains("Received: 3 MB of 3 MB", done);
        }

        [Fact]
        public void AbortFromAnotherRequestStopsTheUpload()
        {
            Task<HttpResponseMessage> upload = SlowUpload("aborted.bin", out string uploadID);
            // The abort is sent only after the status page shows the module's progress entry as
            // Uploading.
            while (!Status(uploadID).Contains("Status: Uploading"))
                Thread.Sleep(100);
            // Abort marks the stored entry Error; on its next chunk the module reads that under
            // the lock, deletes the temp files so far and ends the request.
            site.Get("Abort.aspx?UploadID=" + uploadID);
            try { Assert.DoesNotContain("aborted.bin", upload.Result.Content.ReadAsStringAsync().Result); }
            catch (AggregateException) { } // the server may close the connection before the body is sent

            Assert.Contains("Status: Error", Status(uploadID));
            Assert.False(File.Exists(Path.Combine(site.Folder, "uploads", "saved", "aborted.bin")));
            // Empty because the module deleted every temp file written before the abort.
            Assert.Empty(Directory.GetFiles(Path.Combine(site.Folder, "uploads", "temp")));
        }

        [Fact]
        public void RegistrationsPutTheirUrlAndAFreshUploadIDIntoTheOnclick()
        {
            string html = site.Get("Register.aspx");
            Assert.Contains("Before: Please call RegisterProgressBar () to set an UploadID before calling this event.;", html);

            // The first three only open the custom URL; the last three first run the validator and
            // cancel the click when it returns false.
            string[] ids = { "UrlButton", "UrlLink", "UrlImage", "CheckButton", "CheckLink", "CheckImage" };
            foreach (string id in ids)
                Assert.Matches("window.open \\(\"custom.aspx\\?UploadID=[0-9a-f-]{36}\"", Onclick(html, id));
            foreach (string id in ids.Skip(3))
                Assert.StartsWith("VelriRaValidator=check();if(VelriRaValidator == false)return false;", Onclick(html, id));
            Assert.Matches("window.open \\(\"/AspnetUpload1_1/UploadStatus.aspx\\?UploadID=[0-9a-f-]{36}\"", Onclick(html, "Modeless"));
            // Six ids plus Modeless give 7 onclicks; 7 distinct matches mean each registration got
            // its own UploadID.
            Assert.Equal(7, ids.Append("Modeless").Select(id => Regex.Match(Onclick(html, id), "UploadID=([0-9a-f-]{36})").Value).Distinct().Count());
        }
    }
}
