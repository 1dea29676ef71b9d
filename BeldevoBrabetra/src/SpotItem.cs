using System;

namespace Beldevo.Brabetra
{
    /// <summary>A spot colour and its CMYK values (0..1).</summary>
    [Serializable]
    public struct SpotItem
    {
        public string SpotName { get; set; }
        public float C { get; set; }
        public float M { get; set; }
        public float Y { get; set; }
        public float K { get; set; }
    }
}
