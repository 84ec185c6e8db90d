/*
 * Converts a byte array to Base58 text by reading the bytes as one big-endian number, writing that
 * number in base 58 with the Digits alphabet, and then adding a '1' for each leading zero byte.
 */
using System.Security.Cryptography;
using System.Numerics;

namespace belbeNex.Helper
{
    public class Base58
    {

        private const string Digits = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

        public static string Encode(byte[] data)
        {
            // Decode byte[] to BigInteger
            BigInteger intData = 0;
            for (int i = 0; i < data.Length; i++)
            {
                intData = intData * 256 + data[i];
            }

            // Encode BigInteger to Base58 string
            string result = "";
            while (intData > 0)
            {
                int remainder = (int)(intData % 58);
                intData /= 58;
                result = Digits[remainder] + result;
            }

            // Append `1` for each leading 0 byte
            for (int i = 0; i < data.Length && data[i] == 0; i++)
            {
                // Example: {0, 1} becomes the number 1, which encodes as "2"; the one leading zero
                // byte adds a '1' here, giving "12". An empty array gives "".
                result = '1' + result;
            }
            return result;
        }
    }
}
