using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PellaLor.Common.Windows.Controls
{
	/// <summary>
	/// A panel that repeats its child controls one below the other, in the order they were added,
	/// each as wide as the panel's client area.
	/// </summary>
	[ComVisible(false)]
	public class DataRepeaterPanel : Panel
	{
		protected override void OnLayout(LayoutEventArgs levent)
		{
			int top = AutoScrollPosition.Y;
			foreach (Control c in Controls)
			{
				if (!c.Visible)
				{
					continue;
				}
				c.SetBounds(AutoScrollPosition.X, top, ClientSize.Width, c.Height);
				top += c.Height;
			}
			base.OnLayout(levent);
		}
	}
}
