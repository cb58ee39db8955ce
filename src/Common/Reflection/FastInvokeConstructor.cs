/*
 * Delegate that builds an object from a variable-length argument list.
 */
namespace PellaLor.Common.Reflection
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public delegate object FastInvokeConstructor(params object[] parameters);
}
