/*
 * Percent-encodes a string in form style. Spaces become '+', and ASCII letters, digits and the
 * characters . - * _ are copied unchanged. Every other character is written as the %XX escapes of
 * its UTF-8 bytes. The lookup table is static and is built by the first constructor call, so every
 * later instance shares it. Each instance clears and reuses one StringBuilder on every Encode
 * call.
 */
using System.Text;

namespace Talrelor.IADBs
{
  public class PLGSEncoder
  {
    #region Member Variables

    /// <summary>
    /// Indexed by character code 0–255, where true means the character must be escaped; it stays
    /// null until the first PLGSEncoder is constructed.
    /// </summary>
    static bool[] g_needsConverting = null;
    StringBuilder _builder = new StringBuilder();

    #endregion

    #region Public Methods / Constructors

    public PLGSEncoder()
    {
      if (g_needsConverting == null)
      {
        // Every code starts as needing conversion, and the loops below clear only the unreserved
        // set.
        g_needsConverting = new bool[256];
        for (int i = 0; i < 256; ++i)
          g_needsConverting[i] = true;

        for (int i = '0'; i <= '9'; ++i)
          g_needsConverting[i] = false;
        for (int i='A'; i <= 'Z'; ++i)
          g_needsConverting[i] = false;
        for (int i = 'a'; i <= 'z'; ++i)
          g_needsConverting[i] = false;

        g_needsConverting['.'] = false;
        g_needsConverting['-'] = false;
        g_needsConverting['*'] = false;
        g_needsConverting['_'] = false;
      }
    }

    public string Encode(string strIn)
    {
      // Clearing the reused builder keeps output from an earlier call from being carried into this
      // one.
      _builder.Length = 0;
      foreach (var c in strIn)
      {
        // Space is tested before the table because the table marks it for conversion, which would
        // give "%20". The check c > 0xff short-circuits before the byte cast, so wide characters
        // never index the table through a truncated code.
        if ( c == ' ' )
          _builder.Append('+');
        else if (c > 0xff || g_needsConverting[(byte)c])
          strEncodeAscii2UTF8(c, _builder);
        else
          _builder.Append(c);
      }

      return _builder.ToString();
    }

    #endregion

    #region Private Methods

    private char toHexChar( byte c )
    {
      string hexChars = "0123456789ABCDEF";
      // Only the low four bits pick a digit, so callers pass the high and low halves of a byte
      // separately.
      return hexChars[c & 0x0F];
    }

    /// <summary>
    /// Characters up to 0x7F become one %XX, characters up to 0x7FF become two bytes in UTF-8
    /// form, and the others three bytes.
    /// </summary>
    private void strEncodeAscii2UTF8(char inputChar, StringBuilder builder)
    {
      // A single-byte case: for example, '/' (0x2F) is written as "%2F".
      if (inputChar <= 0x7f)
      {
        builder.Append('%');
        byte b = (byte)(inputChar & 0x7f);
        builder.Append(toHexChar((byte)((b >> 4) & 0x0F)));
        builder.Append(toHexChar((byte)(b & 0x0F)));
      }
      else if (inputChar <= 0x7ff)
      {
        builder.Append('%');
        // Bits 6–10 of the character go into the lead byte, which covers characters up to
        // 0x7FF. For example, 'é' (0xE9) gives C3, then A9, so the output is "%C3%A9".
        byte b1 = (byte)(0xc0 | ((inputChar>>6) & 0x1f));
        builder.Append(toHexChar((byte)((b1 >> 4) & 0x0F)));
        builder.Append(toHexChar((byte)(b1 & 0x0F)));
        byte b2 = (byte)(0x80 | (inputChar & 0x3f));
        builder.Append('%');
        builder.Append(toHexChar((byte)((b2 >> 4) & 0x0F)));
        builder.Append(toHexChar((byte)(b2 & 0x0F)));
      }
      else
      {
        builder.Append('%');
        // The three-byte form takes bits 12–15, 6–11 and 0–5. For example, 0x20AC gives E2, 82 and
        // AC, so the output is "%E2%82%AC".
        byte b1 = (byte)(0xe0 | ((inputChar>>12) & 0x0f));
        builder.Append(toHexChar((byte)((b1 >> 4) & 0x0F)));
        builder.Append(toHexChar((byte)(b1 & 0x0F)));
        byte b2 = (byte)(0x80 | ((inputChar>>6) & 0x3f));
        builder.Append('%');
        builder.Append(toHexChar((byte)((b2 >> 4) & 0x0F)));
        builder.Append(toHexChar((byte)(b2 & 0x0F)));
        byte b3 = (byte)(0x80 | (inputChar & 0x3f));
        builder.Append('%');
        builder.Append(toHexChar((byte)((b3 >> 4) & 0x0F)));
        builder.Append(toHexChar((byte)(b3 & 0x0F)));
      }
    }
    #endregion

  }
}
