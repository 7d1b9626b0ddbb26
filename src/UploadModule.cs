using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Sellafen.Web.Controls.Upload
{
	/// <summary>
	/// Streams a multipart/form-data request through UploadParser while it arrives: each file goes to a temp
	/// file and its serialized description takes its place in the form. Register it in web.config (httpModules).
	/// </summary>
	public class UploadModule : IHttpModule
	{
		// reads of 64 KB fail under mod_mono (seen here); 32 KB reads stream
		private const int ChunkSize = 32 * 1024;

		public void Init (HttpApplication application)
		{
			application.BeginRequest += new EventHandler (UploadModule_BeginRequest);
		}

		public void Dispose ()
		{
		}

		private void UploadModule_BeginRequest (object sender, EventArgs e)
		{
			HttpApplication application = (HttpApplication)sender;
			HttpContext context = application.Context;
			HttpRequest request = context.Request;
			if (request.HttpMethod != "POST" || !request.ContentType.ToLower ().StartsWith ("multipart/form-data"))
				return;

			HttpWorkerRequest worker = (HttpWorkerRequest)((IServiceProvider)context).GetService (typeof (HttpWorkerRequest));
			Encoding encoding = request.ContentEncoding;
			string boundary = "\r\n--" + request.ContentType.Substring (request.ContentType.IndexOf ("boundary=") + 9).Split (';')[0].Trim ('"');
			byte[] arrBoundary = encoding.GetBytes (boundary);
			long totalLength = request.ContentLength;

			// the first chunk gets a CRLF before it, so that the first boundary has the form of every other
			byte[] chunk = Concat (encoding.GetBytes ("\r\n"), worker.GetPreloadedEntityBody () ?? new byte[0]);
			long receivedLength = chunk.Length - 2;

			// the page's settings (AspnetUpload_PreRender) come before the file inputs
			string text;
			int field, start, end;
			while (true)
			{
				text = encoding.GetString (chunk);
				field = text.IndexOf ("name=\"VelriRaRequestLength\"");
				start = field < 0 ? -1 : text.IndexOf ("\r\n\r\n", field);
				end = start < 0 ? -1 : text.IndexOf (boundary, start);
				if (end >= 0 || (field < 0 && text.IndexOf ("filename=\"") >= 0) || receivedLength >= totalLength)
					break;
				byte[] next = ReadChunk (worker, totalLength - receivedLength);
				if (next.Length == 0)
					break;
				receivedLength += next.Length;
				chunk = Concat (chunk, next);
			}
			Hashtable settings = end < 0 ? new Hashtable () : (Hashtable)new LosFormatter ().Deserialize (text.Substring (start + 4, end - start - 4));
			string uploadID = (string)settings["UploadID"] ?? String.Empty;
			string uploadFolder = (string)settings["UploadFolder"] ?? String.Empty;
			int maxRequestLength = settings["MaxRequestLength"] == null ? -1 : (int)settings["MaxRequestLength"];
			bool writeToDisk = maxRequestLength <= 0 || totalLength <= (long)maxRequestLength * 1024;

			HttpApplicationState state = application.Application;
			string progressKey = "Progress" + uploadID;
			if (uploadID != String.Empty)
			{
				Progress progress = new Progress ();
				progress.SetTotalLength (totalLength);
				if (!writeToDisk)
					progress.SetStatus (Progress.UploadStatusEnum.Error);
				state[progressKey] = progress;
			}

			Hashtable files = new Hashtable ();
			context.Items["ConfigInfo4AspnetUpload"] = files;
			MemoryStream body = new MemoryStream ();
			UploadParser parser = new UploadParser (new byte[0], arrBoundary, null, UploadParser.FileStatus.Disk, UploadParser.ReadState.Reading, uploadFolder, writeToDisk, context, String.Empty);
			while (chunk.Length > 0)
			{
				parser = new UploadParser (Concat (parser.PostRequestHeader, chunk), arrBoundary, parser.FileStream, parser.FStatus, parser.RStatus, uploadFolder, writeToDisk, context, parser.curFileName);
				body.Write (parser.PreRequestHeader, 0, parser.PreRequestHeader.Length);

				if (uploadID != String.Empty)
				{
					// the stored entry, so that a Progress.Abort () made meanwhile is seen
					state.Lock ();
					Progress progress = (Progress)state[progressKey];
					bool aborted = writeToDisk && progress.UploadStatus == Progress.UploadStatusEnum.Error;
					progress.SetReceivedLength (receivedLength);
					progress.SetFileName (parser.curFileName);
					progress.SetFileCount (files.Count);
					if (receivedLength >= totalLength && writeToDisk)
						progress.SetStatus (Progress.UploadStatusEnum.Uploaded);
					state[progressKey] = progress;
					state.UnLock ();
					if (aborted)
					{
						if (parser.FStatus == UploadParser.FileStatus.Memory)
							parser.FileStream.Close ();
						foreach (string tempFile in files.Values)
							File.Delete (tempFile);
						application.CompleteRequest ();
						return;
					}
				}
				chunk = ReadChunk (worker, totalLength - receivedLength);
				receivedLength += chunk.Length;
			}

			// one more form field before the closing boundary: the temp files and the UploadID
			files["UploadID"] = uploadID;
			StringWriter writer = new StringWriter ();
			new LosFormatter ().Serialize (writer, files);
			body.SetLength (Math.Max (0, body.Length - arrBoundary.Length - 4));
			byte[] data = encoding.GetBytes (boundary + "\r\nContent-Disposition: form-data; name=\"VelriRaData\"\r\n\r\n" + writer + boundary + "--\r\n");
			body.Write (data, 0, data.Length);

			// no public API hands a body to the request: under Mono, Request.Form reads this field
			typeof (HttpRequest).GetField ("input_stream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (request, body);
		}

		private static byte[] ReadChunk (HttpWorkerRequest worker, long left)
		{
			byte[] buffer = new byte[Math.Min (ChunkSize, left)];
			int read = buffer.Length == 0 ? 0 : worker.ReadEntityBody (buffer, buffer.Length);
			Array.Resize (ref buffer, Math.Max (read, 0));
			return buffer;
		}

		private static byte[] Concat (byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			Buffer.BlockCopy (first, 0, result, 0, first.Length);
			Buffer.BlockCopy (second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
