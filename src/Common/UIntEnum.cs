/*
 * Enumeration-style class whose values are 32-bit unsigned integers with descriptions; it passes
 * both constructors, including the serialization one, through to ExEnum.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	[Serializable]
	[ComVisible(false)]
	public class UIntEnum : ExEnum<UInt32>
	{
		protected UIntEnum(UInt32 value, string description) : base(value, description) { }
		protected UIntEnum(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
