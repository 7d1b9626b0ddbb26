/*
 * Shifts each character down by a key that grows by 1789 per position.
 */
namespace  Sellafen.Web.Controls.Upload
{
	class StringTransformer
	{
		public static string Transform(string input, int key)
		{
			char[] chars = input.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				// The char cast wraps negative results, e.g. 'A' minus 66 gives U+FFFF.
				chars[i] = (char)(chars[i] - key);
				key += 1789;
			}
			return new string(chars);
		}
	}
}
