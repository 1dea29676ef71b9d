// Stand-in for DongleInfoCom.Interop, the COM interop of DongleInfo.dll that reads the licence
// dongle. No dongle can be had here: Initialize answers ENOTFOUND unless a test's own call has
// put a dongle's data into DongleOpClass.Inserted.
using System;

namespace DongleInfoCom.Interop
{
    public enum ErrorCodeDef
    {
        ESUCCESS = 0,
        /// <summary>No dongle is attached.</summary>
        ENOTFOUND = 1,
        /// <summary>The dongle could not be read.</summary>
        ELOCKFAIL = 2,
    }

    public enum LanguageIDDef { LID_CHINESE = 0, LID_ENGLISH_US = 1 }

    public enum LocationIDDef
    {
        LocID_Chn = 0, LocID_HKMT, LocID_SKJ, LocID_Sea, LocID_Europe,
        LocID_NAmerica, LocID_SAmerica, LocID_Afria, LocID_Oceania, LocID_Other
    }

    public enum ProductTypeDef
    {
        ProductVer_Com = 0, ProductVer_News, ProductVer_Pub, ProductVer_Demo_Com,
        ProductVer_DMS, ProductVer_OEM, ProductVer_Demo_News
    }

    public interface IDongleOp
    {
        int Initialize();
        int Uninitialize();
        int GetDongleID();
        /// <summary>0 = no limit, else seconds since 1970-01-01 08:00.</summary>
        uint GetDongleTime();
        int GetNextVerifyTimeLeft();
        /// <summary>A boxed int[].</summary>
        object GetDongleList();
        void GetDongleVersion(ref int major, ref int minor);
        uint GetLangID();
        uint GetLocationID();
        uint GetProductType();
        object GetDeviceID();
        /// <summary>Boxed short[]: 1 where the module is owned.</summary>
        object GetDongleJTP();
        object GetDongleNum();
        object GetDongleLevel();
        /// <summary>Boxed short[]: a count and a level per module.</summary>
        object GetDongleNumLvl();
    }

    /// <summary>What a dongle holds.</summary>
    public class DongleData
    {
        public int ID;
        public uint Time;
        public int NextVerifyDaysLeft;
        public int[] List = new int[0];
        public int Major, Minor;
        public LanguageIDDef Language;
        public LocationIDDef Location;
        public ProductTypeDef Product;
        public string DeviceID = "";
        public short[] JTP = new short[0];
        public short[] Num = new short[0];
        public short[] Level = new short[0];
        public short[] NumLvl = new short[0];
    }

    public class DongleOpClass : IDongleOp
    {
        /// <summary>The attached dongle: none unless a test sets one.</summary>
        public static DongleData Inserted;

        DongleData open;

        public int Initialize()
        {
            open = Inserted;
            return open == null ? (int)ErrorCodeDef.ENOTFOUND : (int)ErrorCodeDef.ESUCCESS;
        }

        public int Uninitialize()
        {
            open = null;
            return 0;
        }

        DongleData Open
        {
            get
            {
                if (open == null) throw new InvalidOperationException("The dongle is not initialized.");
                return open;
            }
        }

        public int GetDongleID() { return Open.ID; }
        public uint GetDongleTime() { return Open.Time; }
        public int GetNextVerifyTimeLeft() { return Open.NextVerifyDaysLeft; }
        public object GetDongleList() { return Open.List; }
        public void GetDongleVersion(ref int major, ref int minor) { major = Open.Major; minor = Open.Minor; }
        public uint GetLangID() { return (uint)Open.Language; }
        public uint GetLocationID() { return (uint)Open.Location; }
        public uint GetProductType() { return (uint)Open.Product; }
        public object GetDeviceID() { return Open.DeviceID; }
        public object GetDongleJTP() { return Open.JTP; }
        public object GetDongleNum() { return Open.Num; }
        public object GetDongleLevel() { return Open.Level; }
        public object GetDongleNumLvl() { return Open.NumLvl; }
    }
}
