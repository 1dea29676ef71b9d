/*
 * Empty data-contract base type for node detail objects.
 */
using System.Runtime.Serialization;


namespace Beldevo.Brabetra.Process
{
    [DataContract]
    public abstract class NodeDetail
    {

    }
}
