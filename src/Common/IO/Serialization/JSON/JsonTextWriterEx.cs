namespace PellaLor.Common.IO.Serialization.JSON
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonTextWriterEx : JsonTextWriter, IJsonWriterEx
	{
		/// <summary>
		/// Read-only, so callers cannot change _isWebSerialization through this property.
		/// </summary>
		public bool IsWebSerialization { get { return _isWebSerialization; } }
	}
}
