/*
 * Delegate that calls a member on target with a packed argument array and returns the result as
 * object.
 */
namespace PellaLor.Common.Reflection
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public delegate object FastInvokeHandler(object target, object[] parameters);
}
