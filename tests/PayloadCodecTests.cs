/*
 * Builds payloads by hand and checks that PayloadCodec.Decode undoes deflate, DES, or both, chosen
 * by the flag byte. Each payload is a flag byte, a zero byte, then the body. Encrypted bodies
 * carry their 8-byte IV and 8-byte key ahead of the ciphertext. When both flags are set, the body
 * is compressed first and then encrypted, so Decode must decrypt before it inflates.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace App.Tests
{
    public class PayloadCodecTests
    {
        // The first header byte holds the flags XOR 0xFFFF: clearing bit 2 asks for DES and
        // clearing bit 8 for deflate.
        private const byte Plain = 0xFF, Des = 0xFD, Deflate = 0xF7, DesThenDeflate = 0xF5;

        private static readonly byte[] Text = Encoding.ASCII.GetBytes("a collage of photos, a collage of photos");

        /// <summary>
        /// Wraps a body in the two-byte header and rewinds the stream, because Decode reads it from
        /// the current position.
        /// </summary>
        private static byte[] Decode(byte flags, byte[] body)
        {
            MemoryStream input = new MemoryStream();
            input.WriteByte(flags);
            input.WriteByte(0);
            input.Write(body, 0, body.Length);
            input.Position = 0;
            return PayloadCodec.Decode(0, input);
        }

        /// <summary>
        /// The deflate stream must be disposed before ToArray, or its final block is never written
        /// to the output.
        /// </summary>
        private static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
            {
                deflate.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Lays out the IV, then the key, then DES ciphertext, which TransformFinalBlock pads to a
        /// multiple of 8 bytes.
        /// </summary>
        private static byte[] Encrypt(byte[] data)
        {
            byte[] iv = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] key = { 11, 12, 13, 14, 15, 16, 17, 18 };
            MemoryStream output = new MemoryStream();
            output.Write(iv, 0, 8);
            output.Write(key, 0, 8);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] cipher = des.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
                output.Write(cipher, 0, cipher.Length);
            }
            return output.ToArray();
        }

        [Fact]
        public void DecodeUndoesEachFlag()
        {
            Assert.Equal(Text, Decode(Plain, Text));
            Assert.Equal(Text, Decode(Deflate, Compress(Text)));
            Assert.Equal(Text, Decode(Des, Encrypt(Text)));
            // Compress runs first and Encrypt wraps its output, matching the order Decode has to
            // reverse.
            Assert.Equal(Text, Decode(DesThenDeflate, Encrypt(Compress(Text))));
        }

        [Fact]
        public void ShorterPayloadAfterLongerOneComesBackWhole()
        {
            byte[] shortText = Encoding.ASCII.GetBytes("short");

            // A longer result is decoded first, so any buffer kept between calls would already
            // hold more bytes than the short text. The asserts below then require the short output
            // to be exact.
            Decode(DesThenDeflate, Encrypt(Compress(Text)));

            Assert.Equal(shortText, Decode(Des, Encrypt(shortText)));
            Assert.Equal(shortText, Decode(Deflate, Compress(shortText)));
        }
    }
}
