/*
 * Stores properties as string pairs in a public dictionary. The PropName indexer uses the enum
 * member's name as its key, so it shares entries with the string indexer. Reading a missing key
 * throws KeyNotFoundException, so callers test IsContain first, and setting a key replaces any
 * existing value.
 */
using System.Collections.Generic;

namespace Beldevo.Brabetra.Impo
{
    public class PropBag : IPropBag
    {
        public Dictionary<string, string> FProp = new Dictionary<string, string>();

        #region IPropBag 成员

        public string this[string name]
        {
            get
            {
                return FProp[name];
            }
            set
            {
                FProp[name] = value;
            }
        }

        public string this[PropName name]
        {
            get
            {
                return FProp[name.ToString()];
            }
            set
            {
                FProp[name.ToString()] = value.ToString();
            }
        }

        public bool IsContain(PropName name)
        {
            if (FProp.ContainsKey(name.ToString()))
                return true;
            else
                return false;
        }

        #endregion
    }
}
