using System.IO;
using Newtonsoft.Json;

namespace PellaLor.Common.IO.Serialization.JSON
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonTextReaderEx : JsonTextReader
	{
		private readonly bool _isWebSerialization;

		public JsonTextReaderEx(TextReader textReader, bool isWebSerialization)
			: base(textReader)
		{
			_isWebSerialization = isWebSerialization;
		}

		/// <summary>
		/// With it set, attributes created with serializeForWeb false are skipped on reading.
		/// </summary>
		public bool IsWebSerialization { get { return _isWebSerialization; } }
	}
}
