using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Implementers write their own JSON to the given writer.
	/// </summary>
	[ComVisible(false)]
	public interface IJSONWritableObject
	{
		void JsonSerialize(JsonWriter writer);
	}
}
