/*
 * Serves as the base for imposition template generators. Each subclass implements Generate to
 * write a template to a path from an ImpoParameter. It can read the file named by
 * BasicTemplateName with Load and fill it through the three setter helpers, which write
 * attributes, child element text or FixedValue attributes.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    public abstract class BasicGenerateImpoTemplate
    {
        /// <summary>
        /// 功能：生成基础任意叠印案例
        /// 输入：案例存储的绝对路径 params：篇幅，纸张宽度，纸张高度等
        /// 输出：true--成功
        /// </summary>
        /// <param name="savePath">案例存储的绝对路径</param>
        /// <param name="info">拼版参数</param>
        public abstract bool Generate(string savePath, ImpoParameter info);

        /// <summary>
        ///本案例绝对路径
        /// </summary>
        public string BasicTemplateName { get; set; }

        /// <summary>
        /// 功能：加载任意叠印基础案例
        /// 输出：根元素 XElement，失败时为 null
        /// </summary>
        public System.Xml.Linq.XElement Load()
        {
            // Any failure, such as a missing file, malformed XML or an unset path, is swallowed
            // and returns null, so callers must check the result.
            try
            {
                XDocument doc = XDocument.Load(BasicTemplateName);
                XElement root = doc.Root;                
                return root;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="element">目标元素</param>
        /// <param name="attributes">属性名和值</param>
        public void SetAttributesValue(System.Xml.Linq.XElement element, Dictionary<string, string> attributes)
        {
            foreach (var attri in attributes)
            {
                // Existing attributes are overwritten, and a null value removes the attribute.
                element.SetAttributeValue(attri.Key, attri.Value);
            }
        }

        /// <summary>
        /// 设置元素值
        /// </summary>
        /// <param name="element">目标元素</param>
        /// <param name="attributes">元素名和值</param>
        public void SetElementsValue(XElement element, Dictionary<string, string> attributes)
        {
            foreach (var attri in attributes)
            {
                // Creates or replaces a child element named by the key and sets its text; a null
                // value removes that child.
                element.SetElementValue(attri.Key, attri.Value);
            }
        }

        /// <summary>
        /// 设置元素值
        /// </summary>
        /// <param name="element">目标元素</param>
        /// <param name="attributes">元素名和值</param>
        public void SetElementsFixedValue(XElement element, Dictionary<string, string> attributes)
        {
            XElement xe;
            foreach (var attri in attributes)
            {
                // Each key must name an existing child that has a FixedValue child, or a
                // NullReferenceException is thrown; CalcValue and Value both receive the same
                // string.
                xe = element.Element(attri.Key).Element("FixedValue");
                xe.SetAttributeValue("CalcValue", attri.Value);
                xe.SetAttributeValue("Value", attri.Value);
            }
        }

    }
}
