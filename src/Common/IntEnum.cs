using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	/// <summary>
	/// Enum-like type with an Int32 value; the serialization constructor lets subclasses be
	/// deserialized.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class IntEnum : ExEnum<Int32>
	{
		protected IntEnum(Int32 value, string description) : base(value, description) { }
		protected IntEnum(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
