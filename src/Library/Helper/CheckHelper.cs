/*
 * Computes checksums over bytes and files: a table-driven, most-significant-bit-first CRC-32 with
 * the 0x04C11DB7 polynomial, a plain byte sum, and SHA-256 or MD5 digests rendered as lower-case
 * hex. The CRC table is built lazily by CreateTable on the first CRC call and is then shared by
 * the one-shot CRC32 overloads and the streaming CRC32Continue overloads. Streaming calls
 * accumulate into the public static ContinueCRC, so a sequence must start with CRC32ContinueReset,
 * feed its chunks in order and read ContinueCRC at the end, which is the order FileCRC32 follows.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Library.Helper
{
    public static class CheckHelper
    {
        //求CRC算法表格，使用生成多项式，需要先调用本方法显式生成CRC表格。
        private static uint[]? table;

        /// <summary>
        /// Running CRC shared by every CRC32Continue call and by FileCRC32; two interleaved
        /// sequences would mix into this one value.
        /// </summary>
        public static uint ContinueCRC = uint.MaxValue;

        /// <summary>
        /// 计算一个文件的CRC32值
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static uint FileCRC32(string fileName)
        {
            // Reads in 8 KB chunks and passes only the count actually read, so a short final chunk
            // adds no stale buffer bytes; Read returning 0 marks the end of the file.
            var fileBuf = new byte[8192];

            CRC32ContinueReset();

            using var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            while (true)
            {
                var stepReadNum = fs.Read(fileBuf, 0, fileBuf.Length);
                if (stepReadNum == 0)
                    break;

                CRC32Continue(fileBuf, 0, stepReadNum);
            }
            // Returns the raw uint accumulator, whereas the CRC32 and CRC32Continue overloads
            // return the same bits cast to int.
            return ContinueCRC;
        }

        public static void CRC32ContinueReset()
        {
            ContinueCRC = uint.MaxValue;
        }

        /// <summary>
        /// CRC32，可连续进行运算的形式，不断的累计直接中间结果。
        /// 连续运算过程中，不需要反转最终结果
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static int CRC32Continue(byte[] bytes)
        {
            return CRC32Continue(bytes, 0, bytes.Length);
        }

        public static int CRC32Continue(byte[] bytes, int start, int length)
        {
            if (table == null)
                CreateTable(0x04C11DB7); //以指字的生成多项式续建

            // Processes bytes start through start + length - 1, updating ContinueCRC after each
            // byte so a later call continues where this one stopped.
            for (int i = 0; i < length; i++)
            {
                // The top eight bits of the running value, XORed with the next input byte, pick
                // the table entry, and the left shift then drops those bits. From 0xFFFFFFFF with
                // input 0xFF the index is 0, table[0] is 0, and the value becomes 0xFFFFFF00.
                var index = (ContinueCRC >> 24 & 0xFF) ^ bytes[i + start];
                ContinueCRC = (ContinueCRC << 8) ^ table![index];
            }
            // The result is neither inverted nor reflected; the int cast only reinterprets the
            // bits.
            return (int)ContinueCRC;
        }

        /// <summary>
        /// 不使用连续运算的版本
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static int CRC32(byte[] bytes)
        {
            return CRC32(bytes, 0, bytes.Length);
        }

        public static int CRC32(byte[] bytes, int start, int length)
        {
            if (table == null)
                CreateTable(0x04C11DB7); //以指字的生成多项式续建

            // Starts from all ones independently of ContinueCRC and applies no final inversion, so
            // an empty range returns 0xFFFFFFFF, which the int cast turns into -1.
            var crc32 = uint.MaxValue;
            for (int i = 0; i < length; i++)
            {
                var index = (crc32 >> 24 & 0xFF) ^ bytes[i + start];
                crc32 = (crc32 << 8) ^ table![index];
            }
            return (int)crc32;
        }

        /// <summary>
        /// 简单的C连累加校验算法，获取校验和
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int GetCheckSum(byte[] data)
        {
            return GetCheckSum(data, 0, data.Length);
        }

        /// <summary>
        /// 简单的C连累加校验算法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="from"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static int GetCheckSum(byte[] data, int from = 0, int length = -1)
        {
            if (length == -1)
                length = data.Length;

            // The sum is held in a uint and wraps past 0xFFFFFFFF without error; bytes 0xFF and
            // 0x02 give 257. A length of -1 is replaced by the whole array length before end is
            // computed.
            uint sum = 0;
            var end = length + from;
            for (var i = from; i < end; i++)
                sum += data[i];

            return (int)sum;
        }

        /// <summary>
        /// 创建CRC的表格。这些表格很多算法共用，所以先调用一次来生成。
        ///  crc32  poly = 0x04C11DB7
        ///  css    poly = 0xA02B5E71
        ///  crc32c poly = 0x04C59C60
        /// </summary>
        /// <param name="poly"></param>
        private static void CreateTable(uint poly)
        {
            // Entry i is the CRC of byte i placed in the top eight bits, after eight shift steps.
            // For example, table[1] equals the polynomial itself. The table is filled before it
            // is set, so a CRC on another thread never sees it half built.
            var t = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                uint crc = (uint)(i << 24);
                for (int j = 0; j < 8; j++)
                {
                    // When the top bit is set, the shift pushes it out and the polynomial is XORed
                    // in. For i = 2, the value 0x02000000 shifts six times to 0x80000000, the
                    // seventh step gives 0x04C11DB7, and the eighth, with the top bit clear, gives
                    // 0x09823B6E.
                    if ((crc & 0x80000000) == 0x80000000) //与1000 0000 xxxx
                    {
                        crc = (crc << 1) ^ poly;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                t[i] = crc;
            }
            table = t;
        }

        public static string GetFileSHA256(string filePath)
        {
            using var fileStream = File.OpenRead(filePath);
            using var sha256 = SHA256.Create();

            var hashBytes = sha256.ComputeHash(fileStream);
            // BitConverter writes pairs like "A1-B2"; removing the dashes and lower-casing yields
            // 64 hex characters for SHA-256.
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }

        public static string GetStringMD5_ToHex(string input)
        {
            // A null input is hashed as the empty string, so the call never fails on null and
            // returns 32 hex characters.
            string text = input ?? "";
            using var md5 = MD5.Create();
            var bytes = Encoding.UTF8.GetBytes(text);
            var hashBytes = md5.ComputeHash(bytes);
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }

        public static byte[] GetStringMD5(string input)
        {
            string text = input ?? "";
            using var md5 = MD5.Create();
            var bytes = Encoding.UTF8.GetBytes(text);
            var hashBytes = md5.ComputeHash(bytes);
            return hashBytes;
        }

        public static string GetDataMD5(byte[] input)
        {
            // A null array is hashed as zero bytes rather than throwing.
            byte[] bytes = input ?? Array.Empty<byte>();
            using var md5 = MD5.Create();
            var hashBytes = md5.ComputeHash(bytes);
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }
    }
}
