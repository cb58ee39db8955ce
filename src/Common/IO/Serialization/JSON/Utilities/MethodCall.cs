#if !PORTABLE
using System.Security.Permissions;
#endif
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON.Utilities
{
	[ComVisible(false)]
	internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
