// Stand-in for SNMPCLib, the COM library that asks a JTP's output device for its state by SNMP.
// No device can be reached here: no JTP has a device address, and an address answers no
// parameters.
namespace SNMPCLib
{
    public class SnmpXClass
    {
        /// <summary>The device address of the JTP: none.</summary>
        public string GetAddress(int jtpID)
        {
            return "";
        }

        /// <summary>All parameters the device reports: none.</summary>
        public string GetAllParams(string address)
        {
            return "";
        }

        /// <summary>The parameters that changed since the last call: none.</summary>
        public string GetUpdateParam(string address)
        {
            return "";
        }
    }
}
