using System.Runtime.InteropServices;
#if NET20
#else
using System.Dynamic;
#endif
#if !(PORTABLE || PORTABLE40)
using PellaLor.Common.IO.Serialization.JSON.Utilities;
#endif
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON.Serialization
{
	[ComVisible(false)]
	public interface IValueProvider
	{
		void SetValue(object target, object value);
		object GetValue(object target);
	}
}
