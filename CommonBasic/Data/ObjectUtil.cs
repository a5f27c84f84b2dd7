/*
 * Serializes objects to XML by reflection, using a public field DatabaseColVsFieldName that
 * FieldMapDbCol.StringToObjects parses into field-to-column mappings. XMLTransfer then converts
 * between attribute-style and element-style rows. Row fragments are wrapped in a NewDataSet root,
 * the root name DataSet.GetXml uses by default.
 */
using System;
using System.Data;
using CommonBasic.Common;
using CommonBasic.Xml;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Xml;
using CommonBasic.Data;
using CommonBasic.File;


namespace CommonBasic.Data
{
	/// <summary>
	/// ObjectUtil 的摘要说明。
	/// </summary>
	public class ObjectUtil
	{
		/// <summary>
		/// 构造方法
		/// </summary>
		public ObjectUtil()
		{
		}

		/// <summary>
		/// 将Object转换为XML
		/// </summary>
		/// <param name="ObjInput">输入对象</param>
		/// <returns></returns>
		public string ObjectToXML(Object ObjInput)
		{
            // Fields are read by reflection; an object without a public DatabaseColVsFieldName,
            // TableName or mapped field makes GetField return null, and the call throws
            // NullReferenceException.
            Type oType = ObjInput.GetType();
			string oAtrs=oType.GetField("DatabaseColVsFieldName").GetValue(ObjInput).ToString();
			ArrayList oArrList=FieldMapDbCol.StringToObjects(oAtrs);
			//定义XML结果集
            StringBuilder sb=new StringBuilder();
			//定义XML结果集分界
			string TableName=oType.GetField("TableName").GetValue(ObjInput).ToString();
            // The element is always named Table, whatever the TableName field holds.
            TableName = "Table";
            sb.Append("<"+TableName);
			FieldMapDbCol fldTmp = null;
			for(int ix=0;ix<oArrList.Count;ix++)
			{
				//获得其中一个配置属性
				fldTmp=(FieldMapDbCol)oArrList[ix];
				//获得这一属性对应的配置性的获得的值
				string fldValue=Convert.ToString(oType.GetField(fldTmp.FieldName).GetValue(ObjInput));
				// Each mapping becomes an attribute named after the column, holding the field's
				// escaped string value: a field holding A&B mapped to column NAME yields
				// NAME="A&amp;B". Convert.ToString turns null values into empty strings.
				sb.Append(" "+fldTmp.DbColName+"=\""+System.Security.SecurityElement.Escape(fldValue)+"\" ");
			}
            sb.Append("/>");
			return sb.ToString();
		}

		/// <summary>
		/// 将对象集转换为系列XML
		/// </summary>
		/// <param name="ObjList">输入对象集</param>
		/// <returns></returns>
		public string ObjectListToXML(ArrayList ObjList)
		{
			StringBuilder XMLResult=new StringBuilder();			
			for(int ix=0;ix<ObjList.Count;ix++)
			{
				//获得其中一个值对象，注意需要处理双重指针问题。
				object ObjValueTmp=ObjList[ix];
				//转化XML
				string XMLRow=this.ObjectToXML(ObjValueTmp);
				XMLResult.Append(XMLRow);
			}
			return this.AddSegmaToDataSetXML(XMLResult.ToString());
		}
        
		public object XMLToObject(Object oInput,string StrInput)
		{
			// Always returns null.
			return null;
		}

		/// <summary>
		/// 将Object转换为DataRowXML
		/// </summary>
		/// <param name="ObjInput">输入对象</param>
		/// <returns></returns>
		public string ObjectToDataRowXML(Object ObjInput)
		{
			//获得Object的XML
			string StrTemp=ObjectToXML(ObjInput);
			XmlDocument xmlDoc=XmlUtil.GetDocFromString(StrTemp);
			XmlNode node=xmlDoc.DocumentElement;
			//调用XMLTransfer将Attribute转化为Element
			XMLTransfer oXMLTransfer=new XMLTransfer();
			XmlNode newNode=oXMLTransfer.XMLAttributeToNode(node);
			return newNode.OuterXml;
		}
		/// <summary>
		/// 将对象集转换为系列DataRowXMLXML
		/// </summary>
		/// <param name="ObjList">输入对象集</param>
		/// <returns></returns>
		public string ObjectListToDataSetXML(ArrayList ObjList)
		{
			StringBuilder XMLResult=new StringBuilder();			
			for(int ix=0;ix<ObjList.Count;ix++)
			{
				//获得其中一个值对象，注意需要处理双重指针问题。
				object ObjValueTmp=ObjList[ix];
				//转化XML
				string strTmp=this.ObjectToXML(ObjValueTmp);
				XmlDocument xmlDoc=XmlUtil.GetDocFromString(strTmp);
				XmlNode node=xmlDoc.DocumentElement;
				XMLTransfer oXMLTransfer=new XMLTransfer();
				XmlNode newNode=oXMLTransfer.XMLAttributeToNode(node);

				XMLResult.Append(newNode.OuterXml);
			}
			return this.AddSegmaToDataSetXML(XMLResult.ToString());
		}
		
		/// <summary>
		/// 将DataSet转换为XML，基于XML通常形式
		/// </summary>
		/// <param name="DsIn">输入DataSet</param>
		/// <returns></returns>
		public string DataSetToXML(DataSet DsIn)
		{
            XMLTransfer oXMLTransfer = new XMLTransfer();
			// Each row element under the GetXml root goes to XMLNodeToAttribute, whose return
			// value is ignored, so the output reflects only what that call does to the node
			// itself.
			XmlDocument xmlDoc=XmlUtil.GetDocFromString(DsIn.GetXml());

			//调用XMLTransfer将Element转化为Attribute
			for (int Docix = 0; Docix < xmlDoc.ChildNodes.Count; Docix++)
			{
				XmlNode Node0 = xmlDoc.ChildNodes[Docix];
				for (int ControlIx = 0; ControlIx < Node0.ChildNodes.Count; ControlIx++)
				{
					XmlNode Node1 = Node0.ChildNodes[ControlIx];
					oXMLTransfer.XMLNodeToAttribute(Node1);
				}
			}
			return xmlDoc.DocumentElement.OuterXml;
		}
		/// <summary>
		/// 将XML转换为DataSetXML
		/// </summary>
		/// <param name="XMLInput">输入XML</param>
		/// <returns></returns>
		public string XMLToDataSetXML(string XMLInput)
		{
            XMLTransfer oXMLTransfer = new XMLTransfer();
			XmlDocument xmlDoc=XmlUtil.GetDocFromString(XMLInput);
			//调用XMLTransfer将Attribute转化为Element
			for (int Docix = 0; Docix < xmlDoc.ChildNodes.Count; Docix++)
			{
				XmlNode Node0 = xmlDoc.ChildNodes[Docix];
				for (int ControlIx = 0; ControlIx < Node0.ChildNodes.Count; ControlIx++)
				{
					XmlNode Node1 = Node0.ChildNodes[ControlIx];
					// Mirror of DataSetToXML: each second-level node goes to XMLAttributeToNode,
					// and its return value is ignored.
					oXMLTransfer.XMLAttributeToNode(Node1);					
				}
			}

			return xmlDoc.InnerXml;
		}
		/// <summary>
		/// 由于简单的XMLToObject无法解决配置问题，所以，采用了先转为DatasetXML的方式，间接进行配置对象的处理
		/// </summary>
		/// <param name="StrTemp">XML行内容</param>
		/// <returns></returns>
		public string AddSegmaToDataSetXML(string StrTemp)
		{
			return "<NewDataSet>"+StrTemp+"</NewDataSet>";
		}
	}
}
