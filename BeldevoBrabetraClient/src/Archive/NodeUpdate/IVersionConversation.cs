/*
 * Single-method contract that fills a new XML document from an old one for a JTP.
 */
using System.Xml;
using System;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    internal interface IVersionConversation
    {
        void Convert(XmlDocument oldDoc, XmlDocument newDoc, JTPClass jtp);
    }
}
