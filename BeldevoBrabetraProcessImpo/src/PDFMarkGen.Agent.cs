/*
 * Gives PDFMarkGen its IGenerateAgent spot, separation, preview, lock-line and HiFi members, and
 * every one of them throws NotImplementedException when called. A caller that reaches any of them
 * gets an exception, never a default value.
 */
using System;
using Beldevo.Brabetra.Impo;

namespace Beldevo.Brabetra.Process.Impo
{
    /// <summary>
    /// The members of IGenerateAgent that no mark calls, for PDFMarkGenCOM and PDFMarkGenSEP; like
    /// DrawMark, the mark PDF makes none of them.
    /// </summary>
    public partial class PDFMarkGen
    {
        public bool FindSpotName(int spotNum, out string name)
        {
            throw new NotImplementedException();
        }

        public bool IsDrawLockLine()
        {
            throw new NotImplementedException();
        }

        public int GetSpotNum()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This overload takes the name as an input along with srcName, unlike the out form above.
        /// It throws in the same way.
        /// </summary>
        public bool FindSpotName(int spotNum, string name, string srcName)
        {
            throw new NotImplementedException();
        }

        public bool IsDrawPreview()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The two SetSeparationMode overloads, one taking a bool and one a string, both throw.
        /// </summary>
        public void SetSeparationMode(bool sepMode, uint len)
        {
            throw new NotImplementedException();
        }

        public void SetSeparationMode(string sepModeStr, uint len)
        {
            throw new NotImplementedException();
        }

        public bool GetSeparationMode()
        {
            throw new NotImplementedException();
        }

        public bool isHiFi()
        {
            throw new NotImplementedException();
        }
    }
}
