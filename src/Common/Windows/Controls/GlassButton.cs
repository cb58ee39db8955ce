using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PellaLor.Common.Windows.Controls
{
	/// <summary>
	/// The button of the dialogs; the designer code sets only the members of Button.
	/// </summary>
	[ComVisible(false)]
	public class GlassButton : Button
	{
	}
}
