/*
 * Exception for a node ID that has no row; the ID is kept in Data and read back by NodeID.
 */
using System;


namespace Beldevo.Brabetra.Process
{
    [Serializable]
    public class ENodeMissing : Exception
    {
        public ENodeMissing(int nodeID)
        {
            Data["NodeID"] = nodeID;
        }

        public int NodeID
        {
            get { return (int)Data["NodeID"]; }
        }
    }
}
