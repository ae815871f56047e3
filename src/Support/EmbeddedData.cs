/*
 * Loads a byte payload once, in the static constructor, from a named manifest resource that
 * ResourceDecoder turns into plain bytes. It then serves typed values from fixed byte offsets.
 * BitConverter reads in machine byte order and throws if the value would run past the end of the
 * payload. CopyPackedBlock reads a block that starts with a length prefix of one, two or four
 * bytes.
 */
using System;
using System.IO;
using System.Text;


namespace Support
{
	internal class EmbeddedData
	{
		static EmbeddedData()
		{
			if (EmbeddedData.payload == null)
			{
				string str = "RlRTLkhybVRpbWVHZXREYXRhTG9nJQ==";
				byte[] bytes = Convert.FromBase64String(str);
				str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
				EmbeddedData.payload = ResourceDecoder.DecodeResource(97L, manifestResourceStream);
			}
		}

		internal static int ReadInt32(int offset)
		{
			return BitConverter.ToInt32(EmbeddedData.payload, offset);
		}

		internal static long ReadInt64(int offset)
		{
			return BitConverter.ToInt64(EmbeddedData.payload, offset);
		}

		internal static float ReadSingle(int offset)
		{
			return BitConverter.ToSingle(EmbeddedData.payload, offset);
		}

		internal static double ReadDouble(int offset)
		{
			return BitConverter.ToDouble(EmbeddedData.payload, offset);
		}

		/// <summary>
		/// The top bits of the first byte give the prefix size. With 0 as the top bit, the length
		/// is that byte, e.g. 0x05 gives 5. With 10 as the top bits, the length takes two bytes
		/// with bit 7 cleared, e.g. 0x81 0x02 gives 258. With 11 as the top bits, the length takes
		/// four bytes with bits 7 and 6 cleared.
		/// </summary>
		internal static void CopyPackedBlock(Array target, int offset)
		{
			int num = 0;
			if ((EmbeddedData.payload[offset] & 128) == 0)
			{
				num = EmbeddedData.payload[offset];
				offset += 1;
			}
			else if ((EmbeddedData.payload[offset] & 64) == 0)
			{
				num = (EmbeddedData.payload[offset] & -129) << 8;
				num |= EmbeddedData.payload[offset + 1];
				offset += 2;
			}
			else
			{
				num = (EmbeddedData.payload[offset] & -193) << 24;
				num |= EmbeddedData.payload[offset + 1] << 16;
				num |= EmbeddedData.payload[offset + 2] << 8;
				num |= EmbeddedData.payload[offset + 3];
				offset += 4;
			}
			// A zero length copies nothing and leaves target untouched.
			if (num < 1)
			{
				return;
			}
			// Copies the bytes that follow the prefix into the start of target, which must be a
			// primitive array with room for num bytes.
			Buffer.BlockCopy(EmbeddedData.payload, offset, target, 0, num);
		}


		internal static readonly byte[] payload;
	}
}
