/*
 * Loads an XML file into memory once and answers XPath queries on that copy. The file is parsed in
 * the constructor, so a missing or malformed file throws there and not during the lookups.
 */
using System;
using System.Xml;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// 读取XML文件，按XPath查找节点
    /// </summary>
    public class UserXmlReader
    {
        private XmlDocument xmlDoc;

        /// <summary>
        /// 打开XML文件
        /// </summary>
        /// <param name="PathFileName">文件的路径和文件名</param>
        public UserXmlReader(string PathFileName)
        {
            xmlDoc = new XmlDocument();
            xmlDoc.Load(PathFileName);
        }

        /// <summary>
        /// 获取第一个匹配的节点，没有时返回null
        /// </summary>
        public XmlNode GetNode(string xpath)
        {
            // Queries read only the copy loaded in the constructor, so later changes to the file
            // on disk are not seen.
            return xmlDoc.SelectSingleNode(xpath);
        }

        /// <summary>
        /// 获取所有匹配的节点
        /// </summary>
        public XmlNodeList GetNodeList(string xpath)
        {
            return xmlDoc.SelectNodes(xpath);
        }
    }
}
