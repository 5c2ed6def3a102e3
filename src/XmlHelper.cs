/*
 * Edits an XML file in place. The constructor loads it, AttReplace and Decrypt change only the
 * in-memory document, and Save writes the result back over the same path. Any edits made without a
 * later call to Save are lost.
 */
using System;
using System.Xml;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// 修改XML文件中的属性并保存回原文件
    /// </summary>
    public class XmlHelper
    {
        private string PathFileName;
        private XmlDocument xmlDoc;

        public XmlHelper(string PathFileName)
        {
            this.PathFileName = PathFileName;
            xmlDoc = new XmlDocument();
            // Keeping whitespace lets Save reproduce the original line breaks and indentation, so
            // only the changed attributes and text differ from the file.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(PathFileName);
        }

        /// <summary>
        /// 替换节点的属性值，节点不存在时不做修改
        /// </summary>
        /// <param name="xpath">节点路径</param>
        /// <param name="attributeName">属性名</param>
        /// <param name="value">新的属性值</param>
        public void AttReplace(string xpath, string attributeName, string value)
        {
            // A match that is not an element, such as an attribute node, gives null through the as
            // cast and is skipped like a missing node.
            XmlElement node = xmlDoc.SelectSingleNode(xpath) as XmlElement;
            if (node != null) node.SetAttribute(attributeName, value);
        }

        /// <summary>
        /// 将各匹配节点的属性值DES解密，不给属性名时解密节点的文本
        /// </summary>
        /// <param name="xpath">节点路径</param>
        /// <param name="attributeNames">属性名</param>
        public void Decrypt(string xpath, params string[] attributeNames)
        {
            // The foreach casts each match to XmlElement, so an XPath that matches text or
            // attribute nodes throws InvalidCastException.
            foreach (XmlElement node in xmlDoc.SelectNodes(xpath))
            {
                // GetAttribute gives an empty string for an attribute the node lacks, and
                // SetAttribute then adds that attribute with whatever DESDecrypt returns.
                foreach (string name in attributeNames)
                    node.SetAttribute(name, clsDESHelper.DESDecrypt(node.GetAttribute(name)));
                if (attributeNames.Length == 0) node.InnerText = clsDESHelper.DESDecrypt(node.InnerText);
            }
        }

        /// <summary>
        /// 保存到打开的文件
        /// </summary>
        public void Save()
        {
            xmlDoc.Save(PathFileName);
        }
    }
}
