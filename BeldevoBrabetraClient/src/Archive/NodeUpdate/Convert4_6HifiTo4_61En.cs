/*
 * Converts a JDF document for job type 162 by turning the FZ_EnableSpotColor flag on
 * SeparationControlParams into a DefaultSpotOperation attribute on the SpotColorRule node, editing
 * oldDoc in place. Nothing changes unless the flag, both of those nodes and the job type are
 * present.
 */
using System.Xml;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    public class Convert4_6HifiTo4_61En : IVersionConversation
    {
        void IVersionConversation.Convert(XmlDocument oldDoc, XmlDocument newDoc, JTPClass jtp)
        {
            // Only job type 162 is converted; every other type passes through unchanged.
            switch (jtp.JtpType)
            {
                case 162:
                    ConvertScreenParam(oldDoc, newDoc);
                    break;
            }
        }

        /// <summary>加网参数节点信息转换</summary>
        private void ConvertScreenParam(XmlDocument oldDoc, XmlDocument newDoc)
        {
            var oldscr = oldDoc.SelectSingleNode("/JDF/ResourcePool/SeparationControlParams");
            if (oldscr == null)
                return;
            var isEnableSpotColor = oldscr.Attributes["FZ_EnableSpotColor"];
            if (isEnableSpotColor == null)
                return;
            // The check ignores case, so "True" or "TRUE" count as enabled and any other text
            // counts as disabled.
            var isSPC = isEnableSpotColor.Value.ToLower().Equals("true") ? true : false;
            var spotColorRole = oldDoc.SelectSingleNode("/JDF/ResourcePool/SpotColorRule");
            if (spotColorRole == null)
                return;

            var defaultSpotOperation = "DefaultSpotOperation";
            var newspo = oldDoc.CreateAttribute(defaultSpotOperation);
            // With spot color enabled the operation is Separation; otherwise the process color
            // model decides it.
            if (isSPC)
            {
                newspo.Value = "Separation";
            }
            else
            {
                var colorantControl = oldDoc.SelectSingleNode("/JDF/ResourcePool/ColorantControl");
                var modelAttr = colorantControl == null ? null : colorantControl.Attributes["ProcessColorModel"];
                var type = modelAttr == null ? string.Empty : modelAttr.Value;
                // A model other than DeviceGray or DeviceCMYK leaves the new attribute without an
                // assigned value.
                if (type.Equals("DeviceGray"))
                {
                    newspo.Value = "Gray";
                }
                else if (type.Equals("DeviceCMYK"))
                {
                    newspo.Value = "CMYK";
                }
                // In this branch the flag is also rewritten to true after the operation is chosen.
                isEnableSpotColor.Value = "true";
            }
            var attrs = spotColorRole.Attributes;
            // Removing any existing attribute first leaves exactly one DefaultSpotOperation on the
            // node.
            if (attrs[defaultSpotOperation] != null)
                attrs.Remove(attrs[defaultSpotOperation]);
            attrs.Append(newspo);
        }
    }
}
