/*
 * Loads a byte payload once from an embedded resource of the executing assembly and reads
 * length-prefixed UTF-16 strings out of it by byte offset.
 */
using System;
using System.IO;
using System.Text;


namespace Support
{
	internal class StringTable
	{
		static StringTable()
		{
			if (StringTable.payload == null)
			{
				string str = "RlRTLkhybVRpbWVHZXREYXRhTG9nJA==";
				byte[] bytes = Convert.FromBase64String(str);
				str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				// The resource name is kept as Base64 text.
				Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
				StringTable.payload = ResourceDecoder.DecodeResource(97L, manifestResourceStream);
			}
		}

		/// <summary>
		/// Uses the same length prefix as EmbeddedData.CopyPackedBlock. The length counts UTF-16 bytes, so 10
		/// bytes give 5 characters. Strings are interned, so repeated calls return the same
		/// instance.
		/// </summary>
		internal static string GetString(int offset)
		{
			int num = 0;
			// The first byte's top bits pick the prefix size. A clear top bit means a one-byte
			// length up to 127, bits 10 a two-byte 14-bit length, and bits 11 a four-byte 30-bit
			// length. For example, bytes 0x81 0x02 give (1 << 8) | 2 = 258 and skip two bytes.
			if ((StringTable.payload[offset] & 128) == 0)
			{
				num = StringTable.payload[offset];
				offset += 1;
			}
			else if ((StringTable.payload[offset] & 64) == 0)
			{
				num = (StringTable.payload[offset] & -129) << 8;
				num |= StringTable.payload[offset + 1];
				offset += 2;
			}
			else
			{
				num = (StringTable.payload[offset] & -193) << 24;
				num |= StringTable.payload[offset + 1] << 16;
				num |= StringTable.payload[offset + 2] << 8;
				num |= StringTable.payload[offset + 3];
				offset += 4;
			}
			if (num < 1)
			{
				return string.Empty;
			}
			string value = Encoding.Unicode.GetString(StringTable.payload, offset, num);
			return string.Intern(value);
		}


		internal static readonly byte[] payload;
	}
}
