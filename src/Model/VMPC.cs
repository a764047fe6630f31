using System;
using System.Text;

namespace DraviNor.Model
{
    /// <summary>
    /// The VMPC stream cipher. A string is encoded as Base64 of its UTF-8 bytes XORed with the
    /// key stream set up by the key and the vector; decoding reverses it. Null passes through.
    /// </summary>
    public static class VMPC
    {
        public static string EncodeString(string s, string key, string vector)
        {
            if (s == null)
            {
                return null;
            }
            return Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(s), key, vector));
        }

        public static string DecodeString(string s, string key, string vector)
        {
            if (s == null)
            {
                return null;
            }
            return Encoding.UTF8.GetString(Crypt(Convert.FromBase64String(s), key, vector));
        }

        /// <summary>
        /// XORs data with the VMPC key stream; the same call encrypts and decrypts.
        /// </summary>
        static byte[] Crypt(byte[] data, string key, string vector)
        {
            var p = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                p[i] = (byte)i;
            }
            byte s = 0;
            Schedule(p, ref s, Encoding.UTF8.GetBytes(key));
            Schedule(p, ref s, Encoding.UTF8.GetBytes(vector));
            byte n = 0;
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                s = p[(byte)(s + p[n])];
                result[i] = (byte)(data[i] ^ p[(byte)(p[p[s]] + 1)]);
                (p[n], p[s]) = (p[s], p[n]);
                n++;
            }
            return result;
        }

        /// <summary>
        /// One key-scheduling pass of 768 steps over the permutation.
        /// </summary>
        static void Schedule(byte[] p, ref byte s, byte[] k)
        {
            for (int m = 0; m < 768; m++)
            {
                byte n = (byte)m;
                s = p[(byte)(s + p[n] + k[m % k.Length])];
                (p[n], p[s]) = (p[s], p[n]);
            }
        }
    }
}
