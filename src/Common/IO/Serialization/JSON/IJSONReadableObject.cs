using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Marks an object that reads itself from JSON with its own JsonDeserialize(JsonReader).
	/// </summary>
	[ComVisible(false)]
	public interface IJSONReadableObject
	{
	}
}
