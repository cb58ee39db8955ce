/*
 * Handler signature that receives the sender and ActionEventArgs typed by T and S.
 */
namespace PellaLor.Common.Parser.Spart.Actions
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public delegate void ActionHandler<T, S>(
		object sender
	  , ActionEventArgs<T, S> args);
}
