/*
 * Turns a resource stream into bytes. It skips three header bytes, reads an inverted flag byte,
 * then DES-decrypts and/or inflates according to that byte; if neither step runs, it returns the
 * remaining raw bytes. Both working MemoryStreams are static and reused on every call, so
 * DecodeLocked serializes decoding through syncRoot. DecodeResource repeats the decode without the
 * lock if the locked call throws.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace Support {
    internal class ResourceDecoder {
        private static readonly object syncRoot;
        private static readonly MemoryStream decryptedStream;
        private static readonly MemoryStream inflatedStream;

        static ResourceDecoder() {
            decryptedStream = new MemoryStream(0);
            inflatedStream = new MemoryStream(0);
            syncRoot = new object();
        }

        /// <summary>
        /// Parses the 16 hex digits after "PublicKeyToken=" into a long and reverses its bytes so
        /// that the array follows the text order. For example, 0011223344556677 gives bytes 00 11
        /// ... 77 on a little-endian machine. It returns null for an unsigned "null" token or on
        /// any parse error.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly) {
            try {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0) {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0) {
                    return null;
                }
                // Skips past the 15 characters of the "PublicKeyToken=" marker.
                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N') {
                    return null;
                }
                string tokenText = fullName.Substring(index, 16);
                long token = long.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);
                byte[] tokenBytes = BitConverter.GetBytes(token);
                Array.Reverse(tokenBytes);
                return tokenBytes;
            } catch {}
            return null;
        }

        internal static byte[] DecodeLocked(Stream source) {
            lock (syncRoot) {
                return DecodeStream(97L, source);
            }
        }

        internal static byte[] DecodeResource(long tag, Stream source) {
            try {
                return DecodeLocked(source);
            } catch {
                return DecodeStream(97L, source);
            }
        }

        internal static byte[] DecodeStream(long tag, Stream input) {
            Stream stream = input;
            MemoryStream result = null;
            for (int i = 1; i < 4; i++) {
                input.ReadByte();
            }
            ushort flags = (ushort)input.ReadByte();
            // The flag byte is stored inverted. After inversion, bit value 2 selects DES and bit
            // value 8 selects deflate; for example, a stored 0xF5 inverts to low byte 0x0A, which
            // enables both.
            flags = (ushort)~flags;
            if ((flags & 2) != 0) {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                // An 8-byte IV and then an 8-byte key follow the flag byte in the stream.
                input.Read(iv, 0, 8);
                des.IV = iv;
                byte[] key = new byte[8];
                input.Read(key, 0, 8);
                bool allZero = true;
                foreach (byte keyByte in key) {
                    if (keyByte != 0) {
                        allZero = false;
                        break;
                    }
                }
                // A key of all zero bytes is replaced by the executing assembly's public key token
                // bytes.
                if (allZero) {
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = key;
                // Rewinds the shared buffer so this call writes from the start.
                decryptedStream.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];
                int position = (int)input.Position;
                // Transforms whole blocks while more than one block remains, leaving 1 to
                // blockSize bytes for TransformFinalBlock, which also strips padding. With 8-byte
                // blocks and 24 bytes left, the loop handles two blocks and the final call gets
                // the last 8.
                while (position + blockSize < input.Length) {
                    input.Read(inputBlock, 0, blockSize);
                    int written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
                    decryptedStream.Write(outputBlock, 0, written);
                    position += blockSize;
                }
                input.Read(inputBlock, 0, (int)(input.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
                decryptedStream.Write(finalBlock, 0, finalBlock.Length);
                stream = decryptedStream;
                stream.Position = 0L;
                result = decryptedStream;
            }
            // Inflates from the decrypted buffer if DES ran, otherwise from the input at its
            // current position.
            if ((flags & 8) != 0) {
                inflatedStream.Position = 0L;
                DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
                int chunkSize = 1000;
                byte[] chunk = new byte[chunkSize];
                int read;
                do {
                    read = deflateStream.Read(chunk, 0, chunkSize);
                    if (read > 0) {
                        inflatedStream.Write(chunk, 0, read);
                    }
                } while (read >= chunkSize);
                result = inflatedStream;
            }
            if (result != null) {
                return result.ToArray();
            }
            // With neither flag set, the bytes after the header are returned unchanged; the
            // checked cast throws OverflowException if the remainder exceeds int.MaxValue.
            byte[] plain = new byte[checked((int)(input.Length - input.Position))];
            input.Read(plain, 0, plain.Length);
            return plain;
        }
    }
}
