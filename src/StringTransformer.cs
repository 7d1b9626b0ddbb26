namespace  Sellafen.Web.Controls.Upload
{
	class StringTransformer
	{
		public static string Transform(string input, int key)
		{
			string text = input;
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				char[] buffer = chars;
				int index = i;
				char current = chars[i];
				int offset = key;
				// The cast wraps the difference modulo 65536, so any key yields a valid char.
				buffer[index] = (char)(current - offset);
				// Offsets grow per character: key 5 gives 5, 1794, 3583.
				key += 1789;
			}
			return new string(chars);
		}
	}
}
