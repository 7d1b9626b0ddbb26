/*
 * Round-trips a string-to-string collection through the page as one opaque token. GetString joins
 * the entries as URL-encoded key=value pairs, each ending in '&'. EncryptToHexFromString then
 * protects the UTF-8 bytes with the machine key, and EncryptedString URL-encodes the result for
 * transport. The string constructor runs the same path backwards: it decodes with the machine key
 * and splits the text back into entries.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;

using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace Sellafen.Web.Controls.Upload
{
	internal class EncryptedUploadConfig:System.Collections.Specialized.NameValueCollection
	{	
		private const string ConfigName = "ConfigInfo4AspnetUpload";
		public EncryptedUploadConfig(){}
		public EncryptedUploadConfig(string encryptedString)
		{
			ParseStringAsNVC(DecryptToStringFromHex(encryptedString));
		}
		public string EncryptedString
		{
			get
			{
				return HttpUtility.UrlEncode(EncryptToHexFromString(GetString()));
			}
		}
		public override string ToString()
		{
			return EncryptedString;
		}
		private string EncryptToHexFromString(string inStr)
		{
			byte[] inputByteArray = Encoding.UTF8.GetBytes(inStr);
			// the site's machine key encrypts and signs it (as hex), so that a changed string is refused;
			// Mono's MachineKey.Protect lets changed strings through, Encode with All does not
			return MachineKey.Encode(inputByteArray, MachineKeyProtection.All);
		}
		private string DecryptToStringFromHex(string str4decrypt)
		{
			byte[] 	inByteArray = MachineKey.Decode(str4decrypt, MachineKeyProtection.All);
			return Encoding.UTF8.GetString(inByteArray);
		}

		private void ParseStringAsNVC(string str)
		{
			string[] allKeys = str.Split(new char[]{'&'});
			// The loop stops one piece short because GetString ends every pair with '&', so the
			// last split piece is empty; "a=1&b=2&" splits into three pieces and two entries are
			// added.
			for (int i=0;i<allKeys.Length-1;i++)
			{	
				this.Add(HttpUtility.UrlDecode(allKeys[i].Substring(0, allKeys[i].IndexOf("="))), HttpUtility.UrlDecode(allKeys[i].Substring(allKeys[i].IndexOf("=")+1)));
			}
		}

		private string GetString()
		{
			StringBuilder sb = new StringBuilder();
			foreach(string strKey in this.AllKeys)
			{
				sb.Append(HttpUtility.UrlEncode(strKey));
				sb.Append('=');
				sb.Append(HttpUtility.UrlEncode(this[strKey]));
				sb.Append('&');
			}
			return sb.ToString();
		}
	}
}
