/*
 * Parses a JDF XML element into a list of integer IDs.
 */
using System.Collections.Generic;
using System.Xml;

namespace Beldevo.Brabetra.Jdf
{
    public interface IReadResInList
    {
        IList<int> Parse(XmlElement jdf);
    }
}
