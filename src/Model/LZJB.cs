using System;
using System.IO;

namespace DraviNor.Model
{
    /// <summary>
    /// LZJB compression. Each group of up to eight items starts with a copy-map byte whose bit i
    /// (from the low bit) marks item i as a two-byte back reference (6 bits length - 3, 10 bits
    /// offset) instead of a literal byte.
    /// </summary>
    public static class LZJB
    {
        const int MatchBits = 6;
        const int MatchMin = 3;
        const int MatchMax = (1 << MatchBits) + (MatchMin - 1);
        const int OffsetMask = (1 << (16 - MatchBits)) - 1;
        const int LempelSize = 1024;

        /// <summary>
        /// Compresses src and returns the compressed bytes, at most src.Length + src.Length / 8 + 1.
        /// </summary>
        public static byte[] Compress(byte[] src)
        {
            var dst = new byte[src.Length + src.Length / 8 + 1];
            var lempel = new int[LempelSize];
            int s = 0, d = 0, copymap = 0, copymask = 1 << 7;
            while (s < src.Length)
            {
                copymask <<= 1;
                if (copymask == 1 << 8)
                {
                    copymask = 1;
                    copymap = d;
                    dst[d++] = 0;
                }
                if (s > src.Length - MatchMax)
                {
                    dst[d++] = src[s++];
                    continue;
                }
                int hash = (src[s] << 16) + (src[s + 1] << 8) + src[s + 2];
                hash += hash >> 9;
                hash += hash >> 5;
                int h = hash & (LempelSize - 1);
                int offset = (s - lempel[h]) & OffsetMask;
                lempel[h] = s;
                int cpy = s - offset;
                if (cpy >= 0 && cpy != s && src[s] == src[cpy] && src[s + 1] == src[cpy + 1] && src[s + 2] == src[cpy + 2])
                {
                    dst[copymap] |= (byte)copymask;
                    int mlen = MatchMin;
                    while (mlen < MatchMax && src[s + mlen] == src[cpy + mlen])
                    {
                        mlen++;
                    }
                    dst[d++] = (byte)(((mlen - MatchMin) << (8 - MatchBits)) | (offset >> 8));
                    dst[d++] = (byte)offset;
                    s += mlen;
                }
                else
                {
                    dst[d++] = src[s++];
                }
            }
            Array.Resize(ref dst, d);
            return dst;
        }

        /// <summary>
        /// Decompresses src into dst until dst is full or src runs out, and returns the number of
        /// bytes written. A back reference before the start of dst throws InvalidDataException.
        /// </summary>
        public static int Decompress(byte[] src, byte[] dst)
        {
            int s = 0, d = 0, copymap = 0, copymask = 1 << 7;
            while (d < dst.Length && s < src.Length)
            {
                copymask <<= 1;
                if (copymask == 1 << 8)
                {
                    copymask = 1;
                    copymap = src[s++];
                    if (s == src.Length)
                    {
                        break;
                    }
                }
                if ((copymap & copymask) != 0)
                {
                    int mlen = (src[s] >> (8 - MatchBits)) + MatchMin;
                    int offset = ((src[s] << 8) | src[s + 1]) & OffsetMask;
                    s += 2;
                    int cpy = d - offset;
                    if (cpy < 0 || offset == 0)
                    {
                        throw new InvalidDataException("Bad LZJB back reference");
                    }
                    while (mlen-- > 0 && d < dst.Length)
                    {
                        dst[d++] = dst[cpy++];
                    }
                }
                else
                {
                    dst[d++] = src[s++];
                }
            }
            return d;
        }
    }
}
