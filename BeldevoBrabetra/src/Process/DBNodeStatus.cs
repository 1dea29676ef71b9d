/*
 * Bit flags for a node's state: HOLD and ERROR can combine to 3, and NORMAL means no flag is set.
 */
using System;

namespace Beldevo.Brabetra.Process
{
    [Flags]
    [Serializable()]
    public enum DBNodeStatus : int
    {
        NORMAL = 0x00,  //正常
        HOLD = 0x01,    //或者挂起
        ERROR = 0x02    //或者错误
    }
}
