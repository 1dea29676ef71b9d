/*
 * Node version conversion that acts only on JTPs of the open type. It inverts the
 * FZ_OverridePsHalftone attribute of the PS-to-PDF advanced parameters in the old document, so
 * "true" becomes "false" and "false" becomes "true". A missing node, a missing attribute or any
 * other value leaves the document unchanged.
 */
namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    using System;

    using System.Xml;

    using DBSvc;

    /// <summary>
    /// 从4.6版本转至高精度版本。
    /// </summary>
    public class Convert4_6enToHifi: IVersionConversation
    {
        public void Convert(XmlDocument oldDoc, XmlDocument newDoc, JTPClass jtp)
        {
            int jtpType = jtp.JtpType;
            if (jtpType == (int)JobSvc.TicketSvc.JTPType.JTPOpen)
            {
                ConvertNormalizerParam(oldDoc, newDoc);
            }
        }

        private void ConvertNormalizerParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            XmlNode node = oldDoc.SelectSingleNode("/JDF/ResourcePool/PSToPDFConversionParams/AdvancedParams");
            if (node == null)
            {
                return;
            }

            XmlAttribute attr = node.Attributes["FZ_OverridePsHalftone"];
            if (attr == null)
            {
                return;
            }

            // The comparison is exact and case-sensitive, so a value such as "True" is kept as it
            // is.
            string boolValue = attr.Value;
            if (boolValue == "true")
            {
                attr.Value = "false";
            }
            else if ( boolValue == "false")
            {
                attr.Value = "true";
            }
        }
    }
}
