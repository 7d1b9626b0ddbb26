/*
 * Parses one chunk of a multipart body and rewrites it. Form fields pass into PreRequestHeader.
 * File parts are streamed to new files and replaced by a field holding a LosFormatter string of
 * the content type, the original name and the saved path. State that spans chunks comes in through
 * the constructor (stream, FileStatus, ReadState, file name) and goes out through the properties.
 * Bytes that cannot yet be judged are kept in PostRequestHeader. Each new file is added to the
 * Hashtable held in context.Items under "ConfigInfo4AspnetUpload".
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Text;

namespace Sellafen.Web.Controls.Upload
{
	internal class UploadParser
	{
		private byte[] prequestheader;
		private byte[] postrequestheader;
		private FileStream m_filestream;
		
		private string currFileName="";
		private UploadParser.FileStatus m_fstatus;
		private UploadParser.ReadState rstatus;

		internal byte[] PostRequestHeader
		{
			get{return postrequestheader;}
		}
		internal byte[] PreRequestHeader
		{
			get{return prequestheader;}
		}
		internal FileStream FileStream
		{
			get{return m_filestream;}
		}
		internal UploadParser.FileStatus FStatus
		{
			get{return m_fstatus;}
		}
		internal UploadParser.ReadState RStatus
		{
			get{return rstatus;}
		}
		internal string curFileName
		{
			get{return currFileName;}
		}
		internal UploadParser(byte[] Raw,byte[] arrBoundary, FileStream fstream, UploadParser.FileStatus fstatus, UploadParser.ReadState rstatus,string uploadFolder,bool writeToDisk, HttpContext context,string currFileName) 
		{
			this.prequestheader = new byte[0];
			this.postrequestheader = new byte[0];
			this.currFileName=currFileName;
			this.m_filestream=fstream;
			this.m_fstatus=fstatus;
			this.rstatus=rstatus;

			//begin parse
			for (int position = 0;position<Raw.Length;)
			{
				int endIndex = this.FindSequence(Raw, arrBoundary, position, Raw.Length);

				// With no boundary start in the rest of the chunk, all of it belongs to the
				// current part. File bytes go to the open stream, and field bytes are appended
				// while Reading; in Disk state with Finished, nothing is kept.
				if(endIndex == -1)//boundary point not reached
				{
					if(this.m_fstatus == FileStatus.Memory)
					{
						this.m_filestream.Write(Raw,position,Raw.Length - position);
						this.m_filestream.Flush();
					}
					else if(this.rstatus == ReadState.Reading)
					{
						byte[] LB = new byte[this.prequestheader.Length + Raw.Length - position];
						this.prequestheader.CopyTo(LB,0);
						Buffer.BlockCopy(Raw,position,LB,this.prequestheader.Length,Raw.Length - position);
						this.prequestheader = LB;
					}
					return;
				}

				// FindSequence also returns the start of a match cut off by the chunk's end. So
				// when fewer than boundary length plus 4 bytes follow endIndex (room for
				// "--\r\n"), the boundary cannot be judged yet: the bytes before it are stored,
				// and everything from endIndex on goes to PostRequestHeader.
				if(Raw.Length - endIndex < arrBoundary.Length+4)//cache the rest then wait for next chunk
				{
					if(this.m_fstatus == FileStatus.Memory)
					{
						this.m_filestream.Write(Raw,position,endIndex - position);
						this.m_filestream.Flush();
					}
					else if(this.rstatus == ReadState.Reading)
					{
						byte[] LB = new byte[this.prequestheader.Length + endIndex - position];
						this.prequestheader.CopyTo(LB,0);
						Buffer.BlockCopy(Raw,position,LB,this.prequestheader.Length,endIndex - position);
						this.prequestheader = LB;
					}
					this.postrequestheader = new byte[Raw.Length - endIndex];
					Buffer.BlockCopy(Raw,endIndex,this.postrequestheader,0,Raw.Length - endIndex);
					return;
				}

				// The boundary ends the part being read. A file is closed and its state moves to
				// Disk, or a field's last bytes are appended; either way ReadState becomes
				// Finished.
				if(this.rstatus == ReadState.Reading)
				{
					if(this.m_fstatus == FileStatus.Memory)
					{
						this.m_filestream.Write(Raw,position,endIndex - position);
						this.m_filestream.Flush();
						this.m_filestream.Close();
						this.m_fstatus = FileStatus.Disk;
						position = endIndex;
					}
					if(position != endIndex)
					{
						byte[] LB = new byte[this.prequestheader.Length + endIndex - position];
						this.prequestheader.CopyTo(LB,0);
						Buffer.BlockCopy(Raw,position,LB,this.prequestheader.Length,endIndex - position);
						this.prequestheader = LB;
						position = endIndex;
					}
					this.rstatus = ReadState.Finished;
				}

				// Byte 45 is '-', so "--" follows the boundary and the body ends. The closing
				// boundary plus "--\r\n" is appended, and parsing stops.
				if(Raw[endIndex + arrBoundary.Length] == 45)//last boundary
				{
					byte[] buffer_b = new byte[this.prequestheader.Length + arrBoundary.Length + 4];
					this.prequestheader.CopyTo(buffer_b,0);
					arrBoundary.CopyTo(buffer_b,this.prequestheader.Length);
					buffer_b[buffer_b.Length-4] = 45;
					buffer_b[buffer_b.Length-3] = 45;
					buffer_b[buffer_b.Length-2] = 13;
					buffer_b[buffer_b.Length-1] = 10;
					this.prequestheader = buffer_b;
					return;
				}

				position = endIndex;
				int idx = this.FindLineEnd(Raw, endIndex + arrBoundary.Length + 2, Raw.Length);
				if(idx <= -1)
				{
					this.postrequestheader = new byte[Raw.Length - endIndex];
					Buffer.BlockCopy(Raw,endIndex,this.postrequestheader,0,Raw.Length - endIndex);
					return;
				}

				string header = context.Request.ContentEncoding.GetString(Raw,endIndex + arrBoundary.Length + 2,idx - endIndex - arrBoundary.Length - 2);//just the header information!
				int filenameStartPos = header.IndexOf("filename=");
				// A part counts as a file only when "filename=" appears after the first character
				// of the header and more than two characters follow it. Otherwise, the header line
				// from the boundary on is copied, and the field's body is read in the next pass.
				if(filenameStartPos<=0 || header.Length-2-(filenameStartPos+9)<=0)
				{
					//form item: keep its header
					byte[] LB = new byte[this.prequestheader.Length + idx - endIndex];
					this.prequestheader.CopyTo(LB,0);
					Buffer.BlockCopy(Raw,position,LB,this.prequestheader.Length,idx - endIndex);
					this.prequestheader = LB;
					position = idx;
					this.rstatus = ReadState.Reading;
					continue;
				}

				filenameStartPos = filenameStartPos+9;
				// Drops the opening quote and the last character, so filename="a.txt" yields
				// a.txt.
				string fileName = header.Substring(filenameStartPos+1,header.Length-(filenameStartPos+1)-1);//file name
				// When writing is off or the name is empty, the part is marked Finished, so its
				// header and body are not copied.
				if(!writeToDisk || fileName==null || fileName == "")
				{
					this.rstatus = ReadState.Finished;
					position = idx;
					continue;
				}

				int endPoint = this.FindLineEnd(Raw, idx + 2, Raw.Length);
				// The content-type line and the CRLF CRLF after it must fit in this chunk;
				// otherwise everything from the boundary on is kept in PostRequestHeader.
				if(endPoint <= -1 || endPoint + 4 >= Raw.Length)
				{
					this.postrequestheader = new byte[Raw.Length - endIndex];
					Buffer.BlockCopy(Raw,endIndex,this.postrequestheader,0,Raw.Length - endIndex);
					return;
				}

				this.currFileName = System.IO.Path.GetFileName(fileName);
				string contentType = context.Request.ContentEncoding.GetString(Raw,idx + 2,endPoint - idx - 2);

				// A new GUID name with the original extension keeps same-named uploads apart; an
				// empty uploadFolder falls back to the system temp folder.
				string newfilename = Guid.NewGuid().ToString() + System.IO.Path.GetExtension(fileName);
								
				// Create the path and file name to check for duplicates.
				string pathToCheck = uploadFolder;
				if( pathToCheck ==string.Empty)
					pathToCheck=System.IO.Path.GetTempPath();
				string tempfileName =  System.IO.Path.Combine(pathToCheck, newfilename); 

				// Taking 11 off the position after "filename=" also removes the "; " before it,
				// leaving the Content-Disposition text up to the field name.
				string strFormName = header.Substring(0, filenameStartPos - 11);
				string strContent = "\r\n"+strFormName + "; CONTENT-TYPE=\"" + System.Environment.NewLine + System.Environment.NewLine;
				StringWriter sw=new StringWriter();
				try
				{
					LosFormatter lFormatter = new LosFormatter();
					Hashtable description = new Hashtable();
					// Substring(14) drops the length of "Content-Type: " from the line.
					description.Add(StringTransformer.Transform("\uE235\uE95E\uF05A\uF75D\uFE4B\u0551\u0C54\u1331\u1A53\u2147\u2839", 1607786994),contentType.Substring(14,contentType.Length - 14).Trim());
					description.Add(StringTransformer.Transform("\uD7D6\uDEF6\uE5F6\uECEC\uF3F2\uFAE2\u01EB\u08E0", 336582544),fileName);
					description.Add("FilePath",tempfileName);
					lFormatter.Serialize(sw,description);
					strContent = strContent + sw.ToString();
				}
				finally
				{
					if(sw!=null)
						sw.Dispose();
				}

				// Now create the Stream.
				this.m_filestream = new FileStream(tempfileName,FileMode.Create);
				// The stream and Memory state also go into context.Items; the body bytes after the
				// blank line are written from position endPoint + 4 on.
				context.Items["curFileStream"]=this.m_filestream;
				this.m_fstatus = FileStatus.Memory;
				context.Items["ParserState"]=this.m_fstatus;

				// Maps the GUID to the saved path; Hashtable.Add throws on a duplicate key.
				Hashtable htFiles = (Hashtable)context.Items["ConfigInfo4AspnetUpload"];
				htFiles.Add(System.IO.Path.GetFileNameWithoutExtension(newfilename),tempfileName);
				context.Items["ConfigInfo4AspnetUpload"] = htFiles;

				byte[] temp = context.Request.ContentEncoding.GetBytes(strContent);
				byte[] buffer = new byte[this.prequestheader.Length + arrBoundary.Length + temp.Length];
				this.prequestheader.CopyTo(buffer,0);
				Buffer.BlockCopy(arrBoundary,0,buffer,this.prequestheader.Length,arrBoundary.Length);
				Buffer.BlockCopy(temp,0,buffer,this.prequestheader.Length + arrBoundary.Length,temp.Length);
				this.prequestheader = buffer;
				this.rstatus = ReadState.Reading;
				position = endPoint + 4;
			}
		}

		/// <summary>
		/// Returns where arrBoundary starts between startpos and endpos, or -1. A match cut off by
		/// endpos still returns its start: "--ab" at the end of a chunk for boundary "--abc" gives
		/// the index of its first '-'.
		/// </summary>
		internal int FindSequence(byte[] bstr,byte[] arrBoundary,int startpos,int endpos)
		{
			int j_pos = -1;
			int matching = 0;
			for(int k_pos=startpos;k_pos<endpos;k_pos++)
			{
				if(bstr[k_pos] == arrBoundary[matching])
				{
					if(j_pos == -1)
						j_pos = k_pos;
					matching = matching+1;
					if(matching == arrBoundary.Length)
					{
						break;
					}
				}
				else
				{
					j_pos= -1;
					matching = 0;
					if(bstr[k_pos] == arrBoundary[matching])
					{
						j_pos = k_pos;
						matching = matching+1;
					}
				}
			}
			return j_pos;
		}

		/// <summary>
		/// Returns the index of the first CR (13) in the range, or -1; callers step 2 past it for
		/// the LF.
		/// </summary>
		internal int FindLineEnd(byte[] bstr,int startpos,int endpos)
		{
			int index=-1;
			for(int i=startpos;i<endpos;i++)
			{
				if(bstr[i] == 13)
				{
					index=i;
					break;
				}
			}
			return index;
		}


		~UploadParser() 
		{
			prequestheader = null;
			postrequestheader = null;
			m_filestream = null;
		}

		internal enum FileStatus 
		{
			Memory = 0,
			Disk = 1
		}

		internal enum ReadState 
		{
			Finished=1,
			Reading=0
		}
	}
}
