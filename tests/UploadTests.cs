/*
 * Posts files through the example pages and checks the names, types and sizes they list, the saved
 * bytes and the emptied temp folders. A request over MaxRequestLength must still deliver its form
 * fields while writing no file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AspnetUpload.Tests
{
    [Collection("site")]
    public class UploadTests
    {
        private readonly ExampleSite site;
        public UploadTests(ExampleSite site) { this.site = site; }

        private string Temp(string folder) => Path.Combine(site.Folder, "uploads", folder);

        /// <summary>Random bytes, with pieces of a boundary's start in them that are no boundary.</summary>
        private static byte[] Binary(int length)
        {
            // Seed 7 makes the bytes the same on every run.
            var data = new byte[length];
            new Random(7).NextBytes(data);
            // These 20 bytes are the start of the real delimiter, "\r\n" plus "--" plus the
            // boundary, cut before it ends. For 307200 bytes they land at 1000, 41000, … 281000,
            // eight times, and the parser must not split there.
            byte[] lookalike = Encoding.ASCII.GetBytes("\r\n------FormBoundary");
            for (int at = 1000; at + lookalike.Length < length; at += 40000)
                lookalike.CopyTo(data, at);
            return data;
        }

        [Fact]
        public void TwoFilesAreListedAndSavedAndAnEmptyInputAddsNothing()
        {
            byte[] big = Binary(300 * 1024), small = Encoding.ASCII.GetBytes("int main(void) { return 0; }\n");
            string page = site.Post("Default.aspx",
                Part.File("file1", "big.bin", "application/octet-stream", big),
                Part.File("file1", "a.c", "text/x-csrc", small),
                Part.File("file1", "", "application/octet-stream", new byte[0]),
                Part.Field("Comment", "after the files"));

            // The small file is 29 bytes, and the empty input with filename "" is not listed.
            Assert.Contains("Comment: after the files<ul><li>big.bin | application/octet-stream | 307200</li><li>a.c | text/x-csrc | 29</li></ul>", page);
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(Temp("saved"), "big.bin")));
            Assert.Equal(small, File.ReadAllBytes(Path.Combine(Temp("saved"), "a.c")));
            Assert.Empty(Directory.GetFiles(Temp("temp")));
        }

        [Fact]
        public void GetUploadFileReturnsTheFirstAndUnloadRemovesTheTempFiles()
        {
            string page = site.Post("First.aspx",
                Part.File("file1", "x", "text/plain", Encoding.ASCII.GetBytes("first")),
                Part.File("file1", "second.txt", "text/plain", Encoding.ASCII.GetBytes("second")));

            // The first file, "x", is returned, and the count is 2.
            Assert.Contains("First: x of 2;", page);
            Assert.Empty(Directory.GetFiles(Temp("first")));
        }

        [Fact]
        public void ARequestOverMaxRequestLengthListsNoFileAndWritesNone()
        {
            // the example's MaxRequestLength is 10240 KB
            string page = site.Post("Default.aspx", Part.File("file1", "huge.bin", "application/octet-stream", new byte[10241 * 1024]),
                Part.Field("Comment", "too long"));

            // The file alone is 10241 * 1024 = 10486784 bytes, over 10240 * 1024 = 10485760, so
            // the module writes nothing to disk; the Comment field still arrives.
            Assert.Contains("Comment: too long<ul></ul>", page);
            Assert.Empty(Directory.GetFiles(Temp("temp")));
            Assert.False(File.Exists(Path.Combine(Temp("saved"), "huge.bin")));
        }
    }
}
