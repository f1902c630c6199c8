/*
 * Form-style URL encoding of a string. The text becomes UTF-8 bytes; letters, digits and ( ) * - .
 * _ ! are kept, each space becomes '+', and every other byte becomes %XX in upper-case hex. E.g.
 * "a b&é" encodes to "a+b%26%C3%A9". Null input returns null.
 */
using System;
using System.Text;

namespace Manina.Windows.Forms
{
    public class WebUtility
    {
        public static string UrlEncode(string value)
        {
            if (value == null)
            {
                return null;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            return Encoding.UTF8.GetString(UrlEncode(bytes, 0, bytes.Length, false));
        }

        private static bool IsUrlSafeChar(char ch)
        {
            if ((((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z'))) || ((ch >= '0') && (ch <= '9')))
            {
                return true;
            }
            switch (ch)
            {
                case '(':
                case ')':
                case '*':
                case '-':
                case '.':
                case '_':
                case '!':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A null array with count 0 is not treated as an error, but it makes UrlEncode return
        /// null. Otherwise a null array or a range outside the array throws.
        /// </summary>
        private static bool ValidateUrlEncodingParameters(byte[] bytes, int offset, int count)
        {
            if ((bytes == null) && (count == 0))
            {
                return false;
            }
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            if ((offset < 0) || (offset > bytes.Length))
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if ((count < 0) || ((offset + count) > bytes.Length))
            {
                throw new ArgumentOutOfRangeException("count");
            }
            return true;
        }

        /// <summary>
        /// Maps 0..15 to '0'..'9' and 'A'..'F'.
        /// </summary>
        private static char IntToHex(int n)
        {
            if (n <= 9)
            {
                return (char) (n + '0');
            }
            return (char) ((n - 10) + 'A');
        }

        /// <summary>
        /// A first pass counts spaces and unsafe bytes so the output is sized exactly: a space
        /// stays one byte as '+', and an unsafe byte grows from one byte to three. With nothing to
        /// change, it returns the input array itself when the range covers all of it, or else a
        /// copy of the range.
        /// </summary>
        private static byte[] UrlEncode(byte[] bytes, int offset, int count)
        {
            if (!ValidateUrlEncodingParameters(bytes, offset, count))
            {
                return null;
            }
            int spaceCount = 0;
            int unsafeCount = 0;
            for (int i = 0; i < count; i++)
            {
                // Each byte is tested as a char, so every byte of a multi-byte UTF-8 character
                // (128 and up) counts as unsafe and is percent-encoded.
                char ch = (char) bytes[offset + i];
                if (ch == ' ')
                {
                    spaceCount++;
                }
                else if (!IsUrlSafeChar(ch))
                {
                    unsafeCount++;
                }
            }
            if ((spaceCount == 0) && (unsafeCount == 0))
            {
                if ((offset == 0) && (bytes.Length == count))
                {
                    return bytes;
                }
                byte[] copy = new byte[count];
                Buffer.BlockCopy(bytes, offset, copy, 0, count);
                return copy;
            }
            byte[] encoded = new byte[count + (unsafeCount * 2)];
            int pos = 0;
            for (int j = 0; j < count; j++)
            {
                byte value = bytes[offset + j];
                char ch = (char) value;
                if (IsUrlSafeChar(ch))
                {
                    encoded[pos++] = value;
                }
                else if (ch == ' ')
                {
                    encoded[pos++] = (byte) '+';
                }
                else
                {
                    encoded[pos++] = (byte) '%';
                    encoded[pos++] = (byte) IntToHex((value >> 4) & 15);
                    encoded[pos++] = (byte) IntToHex(value & 15);
                }
            }
            return encoded;
        }

        /// <summary>
        /// With alwaysCreateNewReturnValue set, the caller never gets its own array back. The
        /// public UrlEncode passes false and may receive the input array unchanged.
        /// </summary>
        private static byte[] UrlEncode(byte[] bytes, int offset, int count, bool alwaysCreateNewReturnValue)
        {
            byte[] buffer = UrlEncode(bytes, offset, count);
            if (!alwaysCreateNewReturnValue || (buffer == null) || (buffer != bytes))
            {
                return buffer;
            }
            return (byte[]) buffer.Clone();
        }
    }
}
