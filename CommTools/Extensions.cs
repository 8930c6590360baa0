using System.Text;

namespace CommTools
{
    public static class Extensions
    {
        /// <summary>
        /// Convert an ASCII string to a UNICODE string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string AsciiToUnicode(this string text)
        {
            // Create two different encodings.
            Encoding ascii = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;

            // Convert the string into a byte[].
            byte[] asciiBytes = ascii.GetBytes(text);

            // Perform the conversion from one encoding to the other.
            byte[] unicodeBytes = Encoding.Convert(ascii, unicode, asciiBytes);

            // Convert the new byte[] into a char[] and then into a string.
            char[] unicodeChars = new char[unicode.GetCharCount(unicodeBytes, 0, unicodeBytes.Length)];
            unicode.GetChars(unicodeBytes, 0, unicodeBytes.Length, unicodeChars, 0);

            string unicodeString = new string(unicodeChars);
            return unicodeString;
        }

        /// <summary>
        /// Convert a UNICODE string to an ASCII string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string UnicodeToAscii(this string text)
        {
            // Create two different encodings.
            Encoding ascii = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;

            // Convert the string into a byte[].
            byte[] unicodeBytes = unicode.GetBytes(text);

            // Perform the conversion from one encoding to the other.
            byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);

            // Convert the new byte[] into a char[] and then into a string.
            char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
            ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);

            string asciiString = new string(asciiChars);
            return asciiString;
        }

        /// <summary>
        /// The teens are tested before the last digit: 11 gives "11th", 111 gives "111th", but 21
        /// gives "21st" and 102 gives "102nd".
        /// </summary>
        public static string ToOrdinal(this int number)
        {
            string res = number.ToString();

            if(number % 100 == 11 || number % 100 == 12 || number % 100 == 13)
            {
                return res + "th";
            }

            // For negative numbers the remainder is negative, so -1 falls to the default and gives
            // "-1th".
            switch(number % 10)
            {
                case 1:
                    res += "st";
                    break;
                case 2:
                    res += "nd";
                    break;
                case 3:
                    res += "rd";
                    break;
                default:
                    res += "th";
                    break;
            }

            return res;
        }

        public static string ToOrdinal(this uint number)
        {
            string result = number.ToString();
            if(number % 100 == 11 || number % 100 == 12 || number % 100 == 13)
            {
                return result + "th";
            }

            switch(number % 10)
            {
                case 1:
                    result += "st";
                    break;
                case 2:
                    result += "nd";
                    break;
                case 3:
                    result += "rd";
                    break;
                default:
                    result += "th";
                    break;
            }

            return result;
        }
    }
}
