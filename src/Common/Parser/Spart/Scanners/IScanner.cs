/*
 * Cursor over T items. Saving Offset and calling Seek lets a parser rewind, and Subvalue reads a
 * span of items as an S.
 */
namespace PellaLor.Common.Parser.Spart.Scanners
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IScanner<T, S>
	{
		bool AtEnd { get; }
		bool Read();
		T Peek();
		long Offset { get; }
		void Seek(long offset);
		S Subvalue(long offset, int length);
	}
}
