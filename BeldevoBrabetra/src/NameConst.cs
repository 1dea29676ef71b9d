using System;
using System.Linq;

namespace Beldevo.Brabetra
{
    /// <summary>The names of the colorants.</summary>
    public static class NameConst
    {
        /// <summary>The spot colour that proof lines are drawn in (a proxy press adds it to every job).</summary>
        public const string ProofSpot = "PROOF200402041614";

        /// <summary>Cyan, Magenta, Yellow, Black: the process colours in their order.</summary>
        public static string[] NameCMYK()
        {
            return new[] { "Cyan", "Magenta", "Yellow", "Black" };
        }

        /// <summary>Red, Green, Blue, White: the colours that stand in the CMYK places on an RGB device.</summary>
        public static string[] NameRGBA()
        {
            return new[] { "Red", "Green", "Blue", "White" };
        }

        public static bool IsCMYK(string name)
        {
            return NameCMYK().Contains(name);
        }

        public static bool IsProofLine(string color)
        {
            return string.Equals(color, ProofSpot, StringComparison.OrdinalIgnoreCase);
        }
    }
}
