using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Marks the project's own JSON writers.
	/// </summary>
	[ComVisible(false)]
	public interface IJsonWriterEx
	{
	}
}
