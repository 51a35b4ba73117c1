namespace Zenbera.Shared {
    using System;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Represents the type of a diagram bar.
    /// </summary>
    [global::System.Serializable]
    public enum BarType2 : byte {
        /// <summary>
        /// Represents standard bars.
        /// </summary>
        Bar = 0,

        /// <summary>
        /// Represents left diamonds.
        /// </summary>
        LeftDiamond = 1,

        /// <summary>
        /// Represents right diamonds.
        /// </summary>
        RightDiamond = 1,

        /// <summary>
        /// Represents anchors.
        /// </summary>
        Anchor = 2
    }
}
