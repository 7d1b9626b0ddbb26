/*
 * Tracks the state of one upload and shares it between requests through the Application store,
 * under "Progress" plus the upload ID. The public constructor copies the stored instance's fields,
 * or stores a fresh instance when none exists. Internal setters change lengths, status, name and
 * count. Abort writes this instance back under the application lock, and Dispose removes the
 * entry. Percent, speed and time left are computed from the fields each time they are read.
 */
using System;
using System.Security.Cryptography;

using System.Web;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace Sellafen.Web.Controls.Upload
{
	public class Progress
	{
		private long _TotalLength = 0;
		private long _ReceivedLength = 0;
		private UploadStatusEnum _UploadStatus = UploadStatusEnum.Initializing;
		private int _Percent = 0;
		private DateTime _StartTime = DateTime.MinValue;
		private string _ConnectionID = string.Empty;
		private string _fileName = string.Empty;
		private int _count = 0;
		public long TotalLength
		{
			get{return this._TotalLength;}
		}
		public long ReceivedLength
		{
			get{return this._ReceivedLength;}
		}
		public UploadStatusEnum UploadStatus
		{
			get{return this._UploadStatus;}
		}
		public int Percent
		{
			get
			{
				if(this._TotalLength>0)
					_Percent = (int)Math.Floor((double)(this._ReceivedLength*100/this._TotalLength));
				return this._Percent;
			}
		}
		internal DateTime StartTime
		{
			get{return this._StartTime;}
		}

		public double Speed
		{
			get
			{
				// This is bytes per second since StartTime: 1000 bytes after 4 seconds gives
				// 250.0, rounded to two decimals.
				TimeSpan span = DateTime.Now-this._StartTime;
				double seconds = span.TotalSeconds;
				if(seconds==0 && this._ReceivedLength==this._TotalLength)//a 0-byte file that completed at once
					seconds = 1.0;
				double s = 0;
				if(seconds>0)//prevent divide zero error
					s = this._ReceivedLength/seconds;
				s = Math.Round(s,2);
				return s;
			}
		}
		public TimeSpan LeftTime
		{
			get
			{
				// TimeSpan.MaxValue stands for an unknown time. With 3000 bytes left at 250 bytes
				// per second, the result is 12 seconds.
				TimeSpan span = TimeSpan.MaxValue;
				double left = this._TotalLength - this._ReceivedLength;
				double speed = this.Speed;
				if(left>0 && speed>0)//no speed before the first bytes: the time left is not known yet
				{
					int s = (int)Math.Round(left/speed,0);
					span = new TimeSpan(0,0,s);
				}
				return span;
			}
		}

		public string FileName
		{
			get{return _fileName;}
		}
		public int FileCount
		{
			get
			{
				return _count;
			}
		}
		internal Progress()
		{
			_StartTime = DateTime.Now;			
		}
		public Progress(string UploadID)
		{
			this._ConnectionID = UploadID;			
			// The fields are copied out, so later setter calls on this instance leave the stored
			// entry unchanged until Abort writes this instance back.
			Progress stored=(Progress)HttpContext.Current.Application["Progress"+UploadID];
			if(stored !=null)
			{
				this._TotalLength = stored.TotalLength;
				this._ReceivedLength = stored.ReceivedLength;
				this._Percent = stored.Percent;
				this._UploadStatus = stored.UploadStatus;
				this._StartTime = stored.StartTime;
				this._fileName = stored.FileName;
				this._count = stored.FileCount;
			}
			else
			{
				HttpContext.Current.Application["Progress"+UploadID] = new Progress();
			}
		}
		public void Abort()
		{
			SetStatus(UploadStatusEnum.Error);
			if(this._ConnectionID != string.Empty)
			{
				HttpContext.Current.Application.Lock();
				HttpContext.Current.Application["Progress"+this._ConnectionID] = this;
				HttpContext.Current.Application.UnLock();
			}
		}
		public string GetFormatString(double size)
		{
			string formattedstring = string.Empty;
			if(size>=1024*1024)
			{
				formattedstring = Math.Round(size/(1024*1024),2)+" MB";
			}
			else
			{
				if(size>=1024)
					formattedstring = Math.Round(size/1024,2)+" KB";				
				else
					formattedstring = size+" byte";		
			}
			return formattedstring;
		}
		internal void SetTotalLength(long length)
		{
			this._TotalLength = length;
		}
		internal void SetReceivedLength(long length)
		{
			this._ReceivedLength = length;
			// The status becomes Uploading only while bytes remain, and it never replaces Error;
			// reaching the total leaves the status as it was.
			if(this._ReceivedLength<this._TotalLength)
			{
				if(this._UploadStatus!=UploadStatusEnum.Error)
					this._UploadStatus = UploadStatusEnum.Uploading;
			}
		}
		internal void SetStatus(UploadStatusEnum uploadstatus)
		{
			this._UploadStatus = uploadstatus;
		}
		internal void SetFileName(string fn)
		{
			_fileName = fn;
		}
		internal void SetFileCount(int count)
		{
			this._count = count;
		}
		public void Dispose()
		{
			if(this._ConnectionID != string.Empty)
				HttpContext.Current.Application.Remove("Progress"+this._ConnectionID);
		}
		public enum UploadStatusEnum
		{
			Initializing = 0,
			Uploading = 1,
			Uploaded = 2,
			Moving=3,
			Completed = 4,
			Error = 5
		}
	}
}
