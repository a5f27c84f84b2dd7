/*
 * Moves values, in place, between an element's attributes and its text-only child elements, in
 * either direction.
 */
using System.Collections.Generic;
using System.Xml;

namespace CommonBasic.Xml
{
	/// <summary>
	/// XML属性与子节点之间的转换
	/// </summary>
	public class XMLTransfer
	{
		/// <summary>
		/// 将节点的属性转为同名子节点（就地转换，并返回该节点）
		/// </summary>
		public XmlNode XMLAttributeToNode(XmlNode node)
		{
			if (node.Attributes == null) return node;
			List<XmlAttribute> attrs = new List<XmlAttribute>();
			// Attributes are copied to a list first, because the loop removes them from the
			// collection it would otherwise walk.
			foreach (XmlAttribute attr in node.Attributes) attrs.Add(attr);
			foreach (XmlAttribute attr in attrs)
			{
				XmlElement child = node.OwnerDocument.CreateElement(attr.Name);
				child.InnerText = attr.Value;
				node.AppendChild(child);
				node.Attributes.Remove(attr);
			}
			return node;
		}

		/// <summary>
		/// 将节点中只含文本的子节点转为同名属性（就地转换）
		/// </summary>
		public void XMLNodeToAttribute(XmlNode node)
		{
			List<XmlNode> children = new List<XmlNode>();
			foreach (XmlNode child in node.ChildNodes)
			{
				// && binds before ||, so this accepts an empty element or a node whose only child
				// is text: <a><b>x</b><c/></a> becomes <a b="x" c=""/>.
				if (child.NodeType == XmlNodeType.Element && !child.HasChildNodes || child.ChildNodes.Count == 1 && child.FirstChild.NodeType == XmlNodeType.Text)
					children.Add(child);
			}
			// Children with the same name overwrite one attribute, so the last one wins.
			foreach (XmlNode child in children)
			{
				((XmlElement)node).SetAttribute(child.Name, child.InnerText);
				node.RemoveChild(child);
			}
		}
	}
}
