using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web;

using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace Sellafen.Web.Controls.Upload
{
	internal class EncryptedUploadConfig:System.Collections.Specialized.NameValueCollection
	{	
		private const string ConfigName = "ConfigInfo4AspnetUpload";
		private readonly byte[] IV = new byte[8]{ 240, 3, 45, 29, 0, 76, 173, 59 };
		public EncryptedUploadConfig(){}
		public EncryptedUploadConfig(string encryptedString)
		{
			ParseStringAsNVC(DecryptToStringFromBase64(encryptedString));
		}
		public string EncryptedString
		{
			get
			{
				return HttpUtility.UrlEncode(EncryptToBase64FromString(GetString()));
			}
		}
		public override string ToString()
		{
			return EncryptedString;
		}
		private string EncryptToBase64FromString(string inStr)
		{
			byte[] inputByteArray = Encoding.ASCII.GetBytes(inStr);
			TripleDESCryptoServiceProvider cs = new TripleDESCryptoServiceProvider();
			MD5CryptoServiceProvider md5hash = new MD5CryptoServiceProvider();
			cs.Key = md5hash.ComputeHash(Encoding.ASCII.GetBytes("YOUR_ENCRYPTION_KEY"));
			cs.IV = IV;
			ICryptoTransform ct = cs.CreateEncryptor();
			return Convert.ToBase64String(ct.TransformFinalBlock(inputByteArray,0,inputByteArray.Length));
		}
		private string DecryptToStringFromBase64(string str4decrypt)
		{
			byte[] 	inByteArray = Convert.FromBase64String(str4decrypt);
			TripleDESCryptoServiceProvider cs = new TripleDESCryptoServiceProvider();
			MD5CryptoServiceProvider md5hash = new MD5CryptoServiceProvider();
			cs.Key = md5hash.ComputeHash(Encoding.ASCII.GetBytes("YOUR_ENCRYPTION_KEY"));
			cs.IV = IV;
			ICryptoTransform ct = cs.CreateDecryptor();
			return Encoding.ASCII.GetString(ct.TransformFinalBlock(inByteArray,0,inByteArray.Length));
		}

		private void ParseStringAsNVC(string str)
		{
			string[] allKeys = str.Split(new char[]{'&'});
			for (int i=0;i<allKeys.Length-1;i++)
			{	
				this.Add(allKeys[i].Substring(0, allKeys[i].IndexOf("=")), allKeys[i].Substring(allKeys[i].IndexOf("=")+1));
			}
		}

		private string GetString()
		{
			StringBuilder sb = new StringBuilder();
			foreach(string strKey in this.AllKeys)
			{
				sb.Append(strKey );
				sb.Append((char)61);
				sb.Append(this[strKey]);
				sb.Append('&');
			}
			return sb.ToString();
		}
	}
}
