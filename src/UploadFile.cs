/*
 * Wraps one uploaded file whose name, content type and temporary path arrive as a
 * LosFormatter-serialized Hashtable, and moves that temporary file to a location the caller picks.
 * The constructor and SaveAs both use the request's Items["ConfigInfo4AspnetUpload"] table: its
 * "UploadID" entry keys a Progress object in application state, and its values are temporary file
 * paths. On failure, either one sets that Progress to Error, deletes every temporary file listed
 * in the table, and rethrows.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.IO;
using Sellafen.Web.Controls.Upload;

namespace Sellafen.Web.Controls.Upload
{
	/// <summary>
	/// Represents an uploaded file
	/// </summary>
	public class UploadFile
	{
        /// <summary>
        /// These string fields start empty and stay empty if the description cannot be
        /// deserialized.
        /// </summary>
        private string _FileName = string.Empty;
        public string FileName
	{
        get
        {
            return _FileName;
        }
	}
        private string _FilePath = string.Empty;
        internal string InnerFilePath
	{
        get
        {
            return _FilePath;
        }
	}
        private string _ContentType = string.Empty;
        public string ContentType
	{
        get
        {
            return _ContentType;
        }
	}
        /// <summary>
        /// Taken from the temporary file's size on disk, not from the description; it stays 0 when
        /// deserialization fails.
        /// </summary>
        private long _ContentLength = 0;

        /// <summary>
		/// Returns the size of uploaded file
		/// </summary>
        public long ContentLength
	{
        get
        {
            return _ContentLength;
        }
	}

        /// <summary>
        /// SerializedDescription must be LosFormatter output of a Hashtable with "ContentType",
        /// "Filename" and "FilePath" keys; a missing key leaves that property null.
        /// </summary>
        internal UploadFile(string SerializedDescription)
        {
            // The object is only built when the request carries a non-empty "VelriRaData" value,
            // the same condition ClearTempFiles checks before deleting anything.
            if ((HttpContext.Current.Request["VelriRaData"] == null || HttpContext.Current.Request["VelriRaData"] == string.Empty))
            {
                throw new ArgumentNullException("VelriRaData", "Exception");
            }
            LosFormatter losFormatter = new LosFormatter();
            try
            {
                Hashtable FileInfoHashtable = (Hashtable)losFormatter.Deserialize(SerializedDescription);
                _ContentType = (string)FileInfoHashtable["ContentType"];
                _FileName = (string)FileInfoHashtable["Filename"];
                _FilePath = (string)FileInfoHashtable["FilePath"];
            }
            catch
            {
                // Any deserialization or cast failure is swallowed here, so the object comes back
                // with empty strings and zero length, and no temporary file is touched.
                return;
            }
            try{
                // Reading the length throws if the temporary file is gone or the path is invalid;
                // that case becomes an Error status plus cleanup before the exception is rethrown.
                FileInfo fi = new FileInfo(_FilePath);
                _ContentLength = fi.Length; 
            }catch(Exception ex){
                Hashtable TempFilesHashtable = (Hashtable)HttpContext.Current.Items["ConfigInfo4AspnetUpload"];
                string guid = (string)TempFilesHashtable["UploadID"];
                // Without an UploadID no progress is recorded, but the temporary files are still
                // cleared.
                if (guid != null)
                {
                    Progress progress = new Progress(guid);
                    progress.SetStatus(Progress.UploadStatusEnum.Error);
                    HttpContext.Current.Application["Progress" + guid] = progress;
                }
		ClearTempFiles();
		throw ex;
	    }
        }
        /// <summary>
        /// Save Uploaded file to new Location
        /// </summary>
        /// <param name="filename"></param>
        public void SaveAs(string filename)
        {
            // the temp files and the UploadID that UploadModule kept for this request
            Hashtable TempFilesHashtable = (Hashtable)HttpContext.Current.Items["ConfigInfo4AspnetUpload"];

            string guid = (string)TempFilesHashtable["UploadID"];

            try
            {
                FileInfo fi = new FileInfo(_FilePath);
                // Progress is only tracked when the table holds an UploadID, and a fresh Progress
                // object replaces any one stored for that ID.
                if (guid != null) {
                    Progress progress = new Progress(guid);
                    bool moving = true;
                    foreach (string temp_file in TempFilesHashtable.Values)
                    {
                        if (File.Exists(temp_file))
                        {
                            moving = true;
                            break;
                        }
                    }
                    if (moving)
                    {
                        progress.SetStatus(Progress.UploadStatusEnum.Moving);
                    }
                    HttpContext.Current.Application["Progress" + guid] = progress;
                }
                // An existing file at the target is deleted first, because FileInfo.MoveTo fails
                // when the destination exists.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                // For a bare file name GetDirectoryName gives an empty string, so nothing is
                // created and the move goes to the current directory.
                string FolderPath = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(FolderPath) && !Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }
                fi.MoveTo(filename);
                if (guid != null)
                {
                    Progress progress = (Progress)HttpContext.Current.Application["Progress" + guid];
                    // When one upload holds several files, only the SaveAs call that moves the
                    // last remaining temporary file sets Completed; earlier calls leave the status
                    // set above.
                    bool temp_files_left = false;
                    foreach (string temp_file in TempFilesHashtable.Values)
                    {
                        if (File.Exists(temp_file))
                        {
                            temp_files_left = true;
                            break;
                        }
                    }
                    if (!temp_files_left)
                    {
                        progress.SetStatus(Progress.UploadStatusEnum.Completed);
                    }
                    HttpContext.Current.Application["Progress" + guid] = progress;
                }
            }
            catch (Exception ex)
            {
                if (guid != null)
                {
                    Progress progress = (Progress)HttpContext.Current.Application["Progress" + guid];
                    progress.SetStatus(Progress.UploadStatusEnum.Error);
                    HttpContext.Current.Application["Progress" + guid] = progress;
                }
                // Cleanup deletes every listed temporary file, including those of other files in
                // the same upload that have not been saved yet.
                ClearTempFiles();
                throw ex;
            }
        }

        private void ClearTempFiles()
        {
            // The paths to delete come from the Items table; the "VelriRaData" value only decides
            // whether deletion runs at all.
            string temp_files_string = HttpContext.Current.Request["VelriRaData"];
            if (temp_files_string != null)
            {
                if (temp_files_string != "")
                {
                    // the temp files that UploadModule wrote for this request
                    Hashtable filenames = (Hashtable)HttpContext.Current.Items["ConfigInfo4AspnetUpload"];
                    foreach (string filename in filenames.Values)
                    {
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                    }
                }
            }
        }
	}
}
