/*
 * Checks that the example page renders a multipart form whose VelriRaRequestLength field carries
 * settings naming the page's UploadID, MaxRequestLength and the temp folder, and that the
 * control's assembly is deployed.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace AspnetUpload.Tests
{
    [Collection("site")]
    public class ExampleTests
    {
        private readonly ExampleSite site;
        public ExampleTests(ExampleSite site) { this.site = site; }

        [Fact]
        public void PageRendersTheUploadFormAndProgressScript()
        {
            string html = site.Get("Default.aspx");
            Assert.Contains("enctype=\"multipart/form-data\"", html);
            // The field is base64; its ASCII text is only searched for strings, not deserialized.
            string settings = Encoding.ASCII.GetString(Convert.FromBase64String(ExampleSite.Field(html, "VelriRaRequestLength")));
            string uploadID = Regex.Match(html, @"/AspnetUpload1_1/UploadStatus\.aspx\?UploadID=([0-9a-f-]{36})").Groups[1].Value;
            Assert.NotEqual("", uploadID);
            Assert.Contains("UploadID", settings);
            Assert.Contains(uploadID, settings);
            Assert.Contains("MaxRequestLength", settings);
            Assert.Contains(Path.Combine(site.Folder, "uploads", "temp"), settings);
            Assert.True(File.Exists(Path.Combine(site.Folder, "AspnetUpload1_1", "AspnetUploadV1.1.dll")));
        }
    }
}
