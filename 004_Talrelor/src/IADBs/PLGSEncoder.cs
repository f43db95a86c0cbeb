/*
 * Percent-encodes text: a space becomes '+', ASCII letters, digits and the marks . - * _ pass
 * through, and any other char is written as the UTF-8 bytes of its UTF-16 code unit, each as %XX
 * in uppercase hex. The constructor fills a static table of which byte values need escaping.
 * Encode walks the input against that table and hands escaped chars to the byte writer, collecting
 * output in a per-instance builder.
 */
using System.Text;

namespace Talrelor.IADBs
{
	class PLGSEncoder
	{
		public PLGSEncoder()
		{
			// The table is static and filled only by the first instance constructed; later
			// instances reuse it.
			if (g_needsConverting == null)
			{
				g_needsConverting = new bool[256];
				for (int i = 0; i < 256; i++)
				{
					g_needsConverting[i] = true;
				}
				for (int i = (int)'0'; i <= (int)'9'; i++)
				{
					g_needsConverting[i] = false;
				}
				for (int i = (int)'A'; i <= (int)'Z'; i++)
				{
					g_needsConverting[i] = false;
				}
				for (int i = (int)'a'; i <= (int)'z'; i++)
				{
					g_needsConverting[i] = false;
				}
				g_needsConverting[(int)'.'] = false;
				g_needsConverting[(int)'-'] = false;
				g_needsConverting[(int)'*'] = false;
				g_needsConverting[(int)'_'] = false;
			}
		}

		public string Encode(string strIn)
		{
			// The builder is kept between calls on this instance, so it is emptied before each
			// run.
			this._builder.Length = 0;
			char c;
			foreach (char c2 in strIn)
			{
				c = c2;
				if (c == ' ')
				{
					this._builder.Append('+');
				}
				else if (c > '\u007f' || PLGSEncoder.g_needsConverting[(int)((byte)c)])
				{
					// Chars above 0x7F are caught before the table lookup, since casting them to
					// byte would alias ASCII entries.
					this.strEncodeAscii2UTF8(c, this._builder);
				}
				else
				{
					this._builder.Append(c);
				}
			}
			return this._builder.ToString();
		}

		private char toHexChar(byte c)
		{
			string ms_hex = "0123456789ABCDEF";
			return ms_hex[(int)(c & 15)];
		}

		/// <summary>
		/// Emits one byte below 0x80, two below 0x800, otherwise three; e.g. 'é' (0xE9) gives 0xC3
		/// 0xA9, written %C3%A9.
		/// </summary>
		private void strEncodeAscii2UTF8(char inputChar, StringBuilder builder)
		{
			if (inputChar <= '\u007f')
			{
				builder.Append('%');
				byte b = (byte)((byte)inputChar & 127);
				builder.Append(this.toHexChar((byte)(b >> 4 & 15)));
				builder.Append(this.toHexChar((byte)(b & 15 & 15)));
				return;
			}
			if (inputChar <= '\u07ff')
			{
				builder.Append('%');
				byte b2 = (byte)(192 | inputChar >> 6 & 31);
				builder.Append(this.toHexChar((byte)(b2 >> 4 & 15)));
				builder.Append(this.toHexChar((byte)(b2 & 15 & 15)));
				byte b3 = (byte)(128 | inputChar & '?');
				builder.Append('%');
				builder.Append(this.toHexChar((byte)(b3 >> 4 & 15)));
				builder.Append(this.toHexChar((byte)(b3 & 15 & 15)));
				return;
			}
			byte b4 = (byte)(224 | inputChar >> 12 & 15);
			builder.Append('%');
			builder.Append(this.toHexChar((byte)(b4 >> 4 & 15)));
			builder.Append(this.toHexChar((byte)(b4 & 15)));
			byte b5 = (byte)(128 | inputChar >> 6 & 63);
			builder.Append('%');
			builder.Append(this.toHexChar((byte)(b5 >> 4 & 15)));
			builder.Append(this.toHexChar((byte)(b5 & 15)));
			byte b6 = (byte)(128 | inputChar & 63);
			builder.Append('%');
			builder.Append(this.toHexChar((byte)(b6 >> 4 & 15)));
			builder.Append(this.toHexChar((byte)(b6 & 15)));
		}

		private static bool[] g_needsConverting;

		private StringBuilder _builder = new StringBuilder();
	}
}
