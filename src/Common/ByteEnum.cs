/*
 * ExEnum specialised to byte values; it adds only the serialization constructor, which passes both
 * arguments to the base.
 */
using System.Runtime.Serialization;

namespace PellaLor.Common
{
    [System.Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ByteEnum : ExEnum<byte>
	{
		protected ByteEnum(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
