/*
 * Adds one flag to Json.NET's JsonTextWriter. IsWebSerialization is fixed when the writer is
 * constructed and is exposed through IJsonWriterEx, so serialization code can check it on each
 * writer.
 */
using System.IO;
using Newtonsoft.Json;

namespace PellaLor.Common.IO.Serialization.JSON
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonTextWriterEx : JsonTextWriter, IJsonWriterEx
	{
		private readonly bool _isWebSerialization;

		public JsonTextWriterEx(TextWriter textWriter, bool isWebSerialization)
			: base(textWriter)
		{
			_isWebSerialization = isWebSerialization;
		}

		public bool IsWebSerialization { get { return _isWebSerialization; } }
	}
}
