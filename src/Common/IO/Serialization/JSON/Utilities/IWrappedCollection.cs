using System.Collections;
using System.Collections.Generic;
#if !PORTABLE
using System.Security.Permissions;
#endif
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON.Utilities
{
	[ComVisible(false)]
	internal interface IWrappedCollection : IList
	{
		object UnderlyingCollection { get; }
	}
}
