/*
 * Decompresses a gzip byte array and reads the whole result as UTF-8 text. The reader, gzip and
 * memory streams are disposed in that order on return.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace QuameVio
{
	public static class StringCompression
	{
		public static string Unzip(byte[] bytes)
		{
			using (MemoryStream input = new MemoryStream(bytes))
			using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
			using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
