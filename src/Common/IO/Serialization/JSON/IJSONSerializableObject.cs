using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Marks an object that is both written to and read from JSON by its own methods.
	/// </summary>
	[ComVisible(false)]
	public interface IJSONSerializableObject
	{
	}
}
