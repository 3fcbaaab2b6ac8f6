/*
 * Turns a stored payload stream into bytes. An inverted flag byte in the header selects DES
 * decryption, Deflate decompression, both or neither, and the rest of the stream is processed to
 * match. Decryption and decompression write into two static MemoryStreams that every call reuses,
 * so all of Decode runs under a lock on syncRoot. The result is copied out with ToArray before the
 * lock is released. GetPublicKeyToken supplies a replacement DES key from the executing assembly's
 * public key token.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;

namespace App
{
    class PayloadCodec
    {
        /// <summary>
        /// Guards the two shared buffers below. A second Decode waits until the first has copied
        /// its result out.
        /// </summary>
        private static readonly object syncRoot;
        private static readonly System.IO.MemoryStream decryptBuffer;
        private static readonly System.IO.MemoryStream inflateBuffer;

        static PayloadCodec()
        {
            PayloadCodec.decryptBuffer = new System.IO.MemoryStream(0);
            PayloadCodec.inflateBuffer = new System.IO.MemoryStream(0);
            PayloadCodec.syncRoot = new object();
        }
        /// <summary>
        /// Returns the eight token bytes in the order they appear as hex in the assembly's full
        /// name. It returns null when the name has no token, when the token is "null", or when
        /// parsing fails for any reason.
        /// </summary>
        private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return null;
                }
                // 15 is the length of "PublicKeyToken=", so index now points at the first hex
                // digit.
                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return null;
                }
                string s = fullName.Substring(index, 16);
                // The 16 hex digits parse to one long. BitConverter gives its bytes in machine
                // order, and on a little-endian machine the reverse restores the written order.
                long value = long.Parse(s, System.Globalization.NumberStyles.HexNumber);
                byte[] array = BitConverter.GetBytes(value);
                Array.Reverse(array);
                return array;
            }
            catch
            {
            }
            return null;
        }
        internal static byte[] Decode(short tag, System.IO.Stream input)
        {
            System.Threading.Monitor.Enter(PayloadCodec.syncRoot);
            byte[] result;
            try
            {
                System.IO.Stream source = input;
                System.IO.MemoryStream output = null;
                // The header byte is stored bit-inverted. Example: a stored 0xF5 becomes 0xFF0A,
                // which has both bit 2 (decrypt) and bit 8 (inflate) set. The second header byte
                // is read and ignored.
                ushort flags = (ushort)input.ReadByte();
                flags ^= 65535;
                input.ReadByte();
                if ((flags & 2) != 0)
                {
                    System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                    byte[] iv = new byte[8];
                    input.Read(iv, 0, 8);
                    des.IV = iv;
                    byte[] key = new byte[8];
                    input.Read(key, 0, 8);
                    // When the eight key bytes read are all zero, the key comes from the
                    // assembly's public key token instead.
                    bool keyIsEmpty = true;
                    foreach (byte b in key)
                    {
                        if (b != 0)
                        {
                            keyIsEmpty = false;
                            break;
                        }
                    }
                    if (keyIsEmpty)
                    {
                        key = PayloadCodec.GetPublicKeyToken(Assembly.GetExecutingAssembly());
                    }
                    des.Key = key;
                    PayloadCodec.decryptBuffer.SetLength(0L);
                    System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();
                    int inputBlockSize = decryptor.InputBlockSize;
                    byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                    byte[] inputBlock = new byte[decryptor.InputBlockSize];
                    // Full blocks are read while more than one block's worth remains. The last
                    // block, full or partial, goes to TransformFinalBlock, which also strips the
                    // padding.
                    int position = (int)input.Position;
                    while ((long)(position + inputBlockSize) < input.Length)
                    {
                        input.Read(inputBlock, 0, inputBlockSize);
                        int count = decryptor.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
                        PayloadCodec.decryptBuffer.Write(outputBlock, 0, count);
                        position += inputBlockSize;
                    }
                    input.Read(inputBlock, 0, (int)(input.Length - (long)position));
                    byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(input.Length - (long)position));
                    PayloadCodec.decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                    source = PayloadCodec.decryptBuffer;
                    source.Position = 0L;
                    // Inflation below, if flagged, reads from the decrypted data. With no inflate
                    // flag, the decrypted bytes themselves are the result.
                    output = PayloadCodec.decryptBuffer;
                }
                if ((flags & 8) != 0)
                {
                    try
                    {
                        // Deflate reads from source, which is either the decrypted buffer or the
                        // raw input after the header.
                        PayloadCodec.inflateBuffer.SetLength(0L);
                        System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(source, System.IO.Compression.CompressionMode.Decompress);
                        int bufferSize = 1000;
                        byte[] buffer = new byte[bufferSize];
                        int read;
                        do
                        {
                            read = deflateStream.Read(buffer, 0, bufferSize);
                            if (read > 0)
                            {
                                PayloadCodec.inflateBuffer.Write(buffer, 0, read);
                            }
                        }
                        while (read >= bufferSize);

                        output = PayloadCodec.inflateBuffer;
                    }
                    catch (Exception)
                    {
                    }
                }
                // With neither flag set, output stays null and the bytes after the header are
                // returned unchanged.
                if (output != null)
                {
                    result = output.ToArray();
                }
                else
                {
                    byte[] remaining = new byte[input.Length - input.Position];
                    input.Read(remaining, 0, remaining.Length);
                    result = remaining;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PayloadCodec.syncRoot);
            }
            return result;
        }
    }
}
