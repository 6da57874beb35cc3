/*
 * Reads the cursor's screen position with Win32 GetCursorPos and converts it with PointFromScreen
 * into the coordinates of the given visual. This works even while WPF mouse events are not being
 * delivered, for example during a drag.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows;


namespace Draleria.TVSPro.Main.Helper
{
	/// <summary>
	/// Reads the current mouse position from Win32, relative to a given visual.
	/// </summary>
	public class MouseUtilities
	{
		/// <summary>
		/// Sequential layout matches the two 32-bit fields Win32 writes into the point.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct Win32Point
		{
			public Int32 X;
			public Int32 Y;
		};
		
		[DllImport("user32.dll")]
		private static extern bool GetCursorPos(ref Win32Point pt);
		
		[DllImport("user32.dll")]
		private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);
		
		public static Point GetMousePosition(Visual relativeTo)
		{
			Win32Point mouse = new Win32Point();
			GetCursorPos(ref mouse);
			// PointFromScreen throws unless relativeTo is connected to a PresentationSource, that
			// is, shown in a window.
			return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
		}
	}
}
