namespace Draleria.TVSPro.Main {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// POINT is a Windows structure.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT {
        /// <summary>
        /// The X value.
        /// </summary>
        public int X;

        /// <summary>
        /// The Y value.
        /// </summary>
        public int Y;

        /// <summary>
        /// Initializes a new instance of the <see cref="POINT"/> struct.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public POINT(int x, int y) {
            // Sequential layout keeps X before Y as two 32-bit ints, the field order the Windows
            // POINT structure uses when passed to native code.
            this.X = x;
            this.Y = y;
            }
        }
    }
