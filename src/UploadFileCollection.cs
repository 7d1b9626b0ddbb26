/*
 * A read-only, index-accessible wrapper around an ArrayList of UploadFile objects: only code in
 * the same assembly can add entries, and count, copying, enumeration and synchronization are all
 * delegated to the list.
 */
using System;
using System.Collections;
using System.Web;
using Sellafen.Web.Controls.Upload;

namespace Sellafen.Web.Controls.Upload
{
	/// <summary>
	/// Collection of UploadFiles object
	/// </summary>
    public class UploadFileCollection : ICollection
    {
        private ArrayList _UploadedFiles = new ArrayList();
        /// <summary>
        /// Entries keep insertion order, and duplicates and null are accepted as ArrayList allows.
        /// </summary>
        internal void Add(UploadFile file)
        {
            _UploadedFiles.Add(file);
        }

        public void CopyTo(System.Array array, int index)
        {
            _UploadedFiles.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator() {
            return _UploadedFiles.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return _UploadedFiles.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return _UploadedFiles.IsSynchronized;
            }
        }

        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the ArrayList.
        /// </summary>
        public UploadFile this[int index]
        {
            get
            {
                return (UploadFile)_UploadedFiles[index];
            }
        }

        public object SyncRoot
        {
            get
            {
                return _UploadedFiles.SyncRoot;
            }
        }
    }
}
