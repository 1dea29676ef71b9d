/*
 * Writes resources into a JDF XML element and reads them back through a database context; reading
 * is marked obsolete.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Jdf.Accessor
{
    public interface IResourceJDFHandler
    {
        void WriteJDF(XmlElement doc, IEnumerable<IResource> res);

        [Obsolete()]
        IEnumerable<IResource> ReadJDF(DBContext db, XmlElement doc);
    }
}
