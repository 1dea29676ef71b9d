/*
 * Serializable set of dot output options: rotation plus mirror, negate and no-blank flags.
 */
using System;
namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    [Serializable]
    public struct RipDotParam
    {
        public int Rotate;
        public bool Mirror;
        public bool Negate;
        public bool NoBlank;
    }//RipDotParam
}//namespace
