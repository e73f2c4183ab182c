/*
 * Reads a resource stream whose fourth byte carries flag bits, then DES-decrypts and/or inflates
 * the rest and returns the resulting bytes. DecodeResource goes through DecodeLocked, which
 * serializes calls with a lock because DecodeStreamCore reuses two static MemoryStreams as working
 * buffers. If taking that path raises HostProtectionException, it decodes without the lock. When
 * both flags are set, the decrypted bytes feed the inflater, so decryption always comes before
 * decompression. With neither flag set, the bytes after the header are returned unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;

namespace ResourceStrings
{
    internal class ResourceDecoder
    {
        /// <summary>
        /// Guards decryptBuffer and inflateBuffer, which every DecodeStreamCore call shares.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Shared across calls and never recreated; each use only rewinds it to position 0.
        /// </summary>
        private static readonly MemoryStream decryptBuffer = new MemoryStream(0);
        private static readonly MemoryStream inflateBuffer = new MemoryStream(0);

        /// <summary>
        /// Parses the 16 hex digits after the token marker in the assembly's full name into 8
        /// bytes, most significant first. It returns null when there is no marker, when the token
        /// reads "null", or when any step throws; for example, "0123456789abcdef" yields 01 23 45
        /// 67 89 AB CD EF.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int start = fullName.IndexOf("PublicKeyToken=");
                if (start < 0)
                {
                    start = fullName.IndexOf("publickeytoken=");
                }
                if (start < 0)
                {
                    return null;
                }

                // Skips past the marker, which is 15 characters long, to the first hex digit.
                start += 15;
                if (fullName[start] == 'n' || fullName[start] == 'N')
                {
                    return null;
                }

                string token = fullName.Substring(start, 16);
                long tokenValue = long.Parse(token, NumberStyles.HexNumber);
                byte[] tokenBytes = BitConverter.GetBytes(tokenValue);
                // BitConverter writes the value in machine byte order, least significant first on
                // little-endian hosts, so reversing restores the order of the hex text.
                Array.Reverse(tokenBytes);
                return tokenBytes;
            }
            catch
            {
            }
            return null;
        }

        internal static byte[] DecodeLocked(Stream input)
        {
            lock (lockObject)
            {
                return DecodeStreamCore(97L, input);
            }
        }

        internal static byte[] DecodeResource(long key, Stream input)
        {
            try
            {
                return DecodeLocked(input);
            }
            catch (HostProtectionException)
            {
                return DecodeStreamCore(97L, input);
            }
        }

        /// <summary>
        /// After the header, the stream must hold an optional 8-byte IV, an 8-byte key and
        /// ciphertext, or raw deflate data.
        /// </summary>
        internal static byte[] DecodeStreamCore(long key, Stream input)
        {
            Stream source = input;
            MemoryStream result = null;

            //   Skip the header bytes
            for (int skip = 1; skip < 4; skip++)
            {
                input.ReadByte();
            }

            ushort flags = (ushort)input.ReadByte();
            // The flag byte is stored inverted. For example, a stored 0xF5 becomes 0xFF0A, which
            // sets both bit 2 and bit 8. At end of stream ReadByte gives -1, which inverts to 0,
            // so no flag is set.
            flags = (ushort)~flags;

            //   Encrypted content
            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                byte[] iv = new byte[8];
                input.Read(iv, 0, 8);
                des.IV = iv;

                byte[] keyBytes = new byte[8];
                input.Read(keyBytes, 0, 8);

                bool emptyKey = true;
                foreach (byte value in keyBytes)
                {
                    if (value != 0)
                    {
                        emptyKey = false;
                        break;
                    }
                }
                if (emptyKey)
                {
                    // When all eight stored key bytes are zero, the executing assembly's public
                    // key token is used as the DES key.
                    keyBytes = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = keyBytes;

                decryptBuffer.Position = 0L;

                ICryptoTransform decryptor = des.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];

                int position = (int)input.Position;
                // Feeds whole blocks while more than one block remains, leaving the last 1 to 8
                // bytes for TransformFinalBlock, which strips the padding. With the position at 20
                // and a length of 44, blocks start at 20 and 28, and 36..43 go to the final call.
                for (; position + blockSize < input.Length; position += blockSize)
                {
                    input.Read(inputBlock, 0, blockSize);
                    int written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
                    decryptBuffer.Write(outputBlock, 0, written);
                }

                input.Read(inputBlock, 0, (int)(input.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
                decryptBuffer.Write(finalBlock, 0, finalBlock.Length);

                // The decrypted buffer, rewound, becomes the inflater's input and, without
                // compression, the result.
                source = decryptBuffer;
                source.Position = 0L;
                result = decryptBuffer;
            }

            //   Compressed content
            if ((flags & 8) != 0)
            {
                inflateBuffer.Position = 0L;

                // Reads from the decrypted buffer, or directly from input just past the header
                // when there is no encryption.
                DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
                int chunkSize = 1000;
                byte[] chunk = new byte[chunkSize];
                int read;
                do
                {
                    read = inflater.Read(chunk, 0, chunkSize);
                    if (read > 0)
                    {
                        inflateBuffer.Write(chunk, 0, read);
                    }
                } while (read >= chunkSize);

                result = inflateBuffer;
            }

            if (result != null)
            {
                return result.ToArray();
            }

            // With no flags set, returns whatever follows the four header bytes.
            byte[] raw = new byte[input.Length - input.Position];
            input.Read(raw, 0, raw.Length);
            return raw;
        }
    }
}
