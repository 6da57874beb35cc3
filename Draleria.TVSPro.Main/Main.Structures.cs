/*
 * Structs mirroring Win32 RECT and WINDOWPLACEMENT. They are laid out sequentially so field order
 * matches the native structures when marshalled, and marked Serializable so a placement can be
 * stored.
 */
using System;
using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Main
{
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        /// <summary>
        /// Field order is the marshalled layout; reordering these fields would shift the values on
        /// the native side.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

    }

    /// <summary>
    /// The Win32 WINDOWPLACEMENT structure, kept in the user settings between sessions.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 expects length to hold this structure's size in bytes before the struct is passed.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
