/*
 * Serializable pair of an int resource ID and an optional DateTime stamp.
 */
using System;
using System.Security.Cryptography;
using Beldevo.Brabetra.DB;
using Elecroc.Cache;

namespace Beldevo.Brabetra.Stock
{
    [Serializable]
    public class ResWithStamp
    {
        public int ResID;
        public DateTime? Stamp;
    }
}
