using System;
using System.Collections.Generic;
using Beldevo.RIP.Local;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// How the RIP writes the dots of a face: into the raw files PathName.page.colour.fmp,
    /// mirrored and negated (1) or not (0), each spot colour as its CMYK values, blank plates left
    /// out when NoBlank is 1.
    /// </summary>
    [Serializable]
    public class FmpPolicy : IPageDotPolicy
    {
        readonly Dictionary<string, float[]> spots = new Dictionary<string, float[]>();

        public FmpPolicy(string pathName)
        {
            PathName = pathName;
        }

        public string PathName { get; private set; }

        public int Mirror { get; set; }

        public int Negate { get; set; }

        public int NoBlank { get; set; }

        /// <summary>Sets the CMYK values of the spots listed; the others keep theirs.</summary>
        public void SetSpotItemList(Dictionary<string, float[]> list)
        {
            foreach (var spot in list)
                spots[spot.Key] = spot.Value;
        }

        public IDictionary<string, float[]> SpotItemList
        {
            get { return spots; }
        }
    }
}
