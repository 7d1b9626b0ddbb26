/*
 * Starts the example site on a free loopback port and waits until Default.aspx answers. It then
 * copies the test pages into the site's folder and offers helpers that fetch pages and post
 * multipart forms the way a browser would. Send collects a rendered page's hidden inputs, adds the
 * caller's parts and the upload button, builds the body by hand and lets the caller choose the
 * HttpContent that carries it. Through the "site" collection, every test class marked with it
 * shares one instance, so they all use one server and one folder. Dispose stops the server and
 * deletes the folder and its log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace AspnetUpload.Tests
{
    /// <summary>Starts the example the way the README does (example/start), on a free loopback port, and stops it at the end.
    /// It runs in a session of its own: Apache signals its whole process group when it stops.</summary>
    public sealed class ExampleSite : IDisposable
    {
        public readonly string Folder;
        public readonly HttpClient Http;
        private readonly Process apache;

        public ExampleSite()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped at
            // once so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = AppContext.BaseDirectory;
            // Climbs from the test binaries' directory until it reaches a directory that holds
            // example/start.
            while (!File.Exists(Path.Combine(root, "example", "start")))
                root = Path.GetDirectoryName(root);
            // The port is part of the name, so two sites on different ports get different folders.
            Folder = "/var/tmp/aspnetupload-tests-" + port;
            // Inside the shell, $0 is the start script and $1 the folder; exec replaces the shell
            // with the script, and everything the script prints goes to the folder's .log file.
            var start = new ProcessStartInfo("setsid", new[] { "bash", "-c", "exec \"$0\" > \"$1.log\" 2>&1", Path.Combine(root, "example", "start"), Folder });
            start.Environment["PORT"] = port.ToString();
            start.Environment["SITE"] = Folder;
            apache = Process.Start(start);
            Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromMinutes(2) };
            // Polls once a second; while fewer than 120 tries have been made and the server is
            // still running, a failed connection (thrown as AggregateException by .Result) is
            // swallowed; after that it escapes and the constructor fails.
            for (int i = 0; ; i++)
            {
                try
                {
                    if (Http.GetAsync("Default.aspx").Result.IsSuccessStatusCode)
                        break;
                }
                catch (AggregateException) when (i < 120 && !apache.HasExited) { }
                Thread.Sleep(1000);
            }
            // Copied only once the site answers.
            foreach (string page in Directory.GetFiles(Path.Combine(root, "tests", "pages")))
                File.Copy(page, Path.Combine(Folder, Path.GetFileName(page)));
        }

        public string Get(string path) => Http.GetStringAsync(path).Result;

        /// <summary>Posts the page back as a browser does: its hidden fields, then the parts, then its upload button.</summary>
        public string Post(string page, params Part[] parts) => Send(page, Get(page), parts).Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Hidden inputs come first, so the settings field precedes the file parts as UploadModule
        /// expects. Each part is written as "--boundary", its Content-Disposition (plus filename
        /// and Content-Type for files), a blank line, its data and CRLF, and the closing line is
        /// "--boundary--".
        /// </summary>
        public HttpResponseMessage Send(string page, string html, Part[] parts, Func<byte[], HttpContent> content = null)
        {
            var all = new List<Part>();
            // Only tags written exactly as type="hidden" followed by name= match; each value is
            // then looked up by Field.
            foreach (Match hidden in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\""))
                all.Add(Part.Field(hidden.Groups[1].Value, Field(html, hidden.Groups[1].Value)));
            all.AddRange(parts);
            all.Add(Part.Field("UploadButton", "Upload"));
            const string boundary = "----FormBoundary7MA4YWxkTrZu0gW";
            var body = new MemoryStream();
            foreach (Part part in all)
            {
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + part.Name + "\"" +
                    (part.FileName == null ? "" : "; filename=\"" + part.FileName + "\"\r\nContent-Type: " + part.ContentType) + "\r\n\r\n";
                body.Write(System.Text.Encoding.UTF8.GetBytes(head));
                body.Write(part.Data);
                body.Write("\r\n"u8);
            }
            body.Write(System.Text.Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
            // By default the bytes go out in one ByteArrayContent; ProgressTests passes a factory
            // that throttles them.
            HttpContent sent = (content ?? (bytes => new ByteArrayContent(bytes)))(body.ToArray());
            // Set without validation so that the boundary parameter stays exactly as written.
            sent.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            return Http.PostAsync(page, sent).Result;
        }

        /// <summary>The value of a hidden field of a rendered page.</summary>
        public static string Field(string html, string name) =>
            WebUtility.HtmlDecode(Regex.Match(html, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);

        public void Dispose()
        {
            Http.Dispose();
            // Sends TERM to the started process and waits up to 30 s before the folder and log are
            // removed.
            Process.Start("kill", "-TERM " + apache.Id).WaitForExit();
            apache.WaitForExit(30000);
            Directory.Delete(Folder, true);
            File.Delete(Folder + ".log");
        }
    }

    /// <summary>
    /// A null FileName makes a plain field with no filename or Content-Type header; an empty
    /// FileName still makes a file part with filename="".
    /// </summary>
    public record Part(string Name, string FileName, string ContentType, byte[] Data)
    {
        public static Part Field(string name, string value) => new Part(name, null, null, System.Text.Encoding.UTF8.GetBytes(value));
        public static Part File(string name, string fileName, string contentType, byte[] data) => new Part(name, fileName, contentType, data);
    }

    /// <summary>
    /// xUnit creates one ExampleSite for all classes in the "site" collection and disposes it after
    /// the last of them.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<ExampleSite> { }
}
