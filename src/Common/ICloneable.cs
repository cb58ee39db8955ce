namespace PellaLor.Common
{
	/// <summary>
	/// Marks a type whose instances can be copied as T.
	/// </summary>
	public interface ICloneable<T>
	{
	}
}
