// Stand-in for the Windows toast API (Windows.UI.Notifications, Windows.Data.Xml.Dom), which exists
// only on Windows 10 and later: the members Toast calls. The XML document is a thin layer over
// System.Xml; a shown toast is written to the console instead of the notification area.
using System;
using System.Linq;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        string InnerText { get; set; }
        XmlNamedNodeMap Attributes { get; }
        IXmlNode AppendChild(IXmlNode newChild);
    }

    public class XmlNode : IXmlNode
    {
        internal readonly System.Xml.XmlNode node;

        internal XmlNode(System.Xml.XmlNode node)
        {
            this.node = node;
        }

        internal static IXmlNode Wrap(System.Xml.XmlNode node)
        {
            if (node == null) return null;
            return node is System.Xml.XmlElement ? new XmlElement((System.Xml.XmlElement)node) : new XmlNode(node);
        }

        public string InnerText
        {
            get { return node.InnerText; }
            set { node.InnerText = value; }
        }

        public XmlNamedNodeMap Attributes
        {
            get { return new XmlNamedNodeMap(node.Attributes); }
        }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            node.AppendChild(((XmlNode)newChild).node);
            return newChild;
        }
    }

    public class XmlElement : XmlNode
    {
        internal XmlElement(System.Xml.XmlElement element) : base(element)
        {
        }

        public void SetAttribute(string name, string value)
        {
            ((System.Xml.XmlElement)node).SetAttribute(name, value);
        }

        public string GetAttribute(string name)
        {
            return ((System.Xml.XmlElement)node).GetAttribute(name);
        }
    }

    public class XmlNamedNodeMap
    {
        private readonly System.Xml.XmlAttributeCollection attributes;

        internal XmlNamedNodeMap(System.Xml.XmlAttributeCollection attributes)
        {
            this.attributes = attributes;
        }

        public IXmlNode GetNamedItem(string name)
        {
            return attributes == null ? null : XmlNode.Wrap(attributes[name]);
        }
    }

    public class XmlNodeList
    {
        private readonly System.Xml.XmlNodeList nodes;

        internal XmlNodeList(System.Xml.XmlNodeList nodes)
        {
            this.nodes = nodes;
        }

        public IXmlNode this[int index]
        {
            get { return XmlNode.Wrap(nodes[index]); }
        }

        public int Length
        {
            get { return nodes.Count; }
        }
    }

    public class XmlDocument
    {
        internal readonly System.Xml.XmlDocument document = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            document.LoadXml(xml);
        }

        public string GetXml()
        {
            return document.OuterXml;
        }

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(document.GetElementsByTagName(tagName));
        }

        public IXmlNode CreateTextNode(string data)
        {
            return XmlNode.Wrap(document.CreateTextNode(data));
        }

        public IXmlNode SelectSingleNode(string xpath)
        {
            return XmlNode.Wrap(document.SelectSingleNode(xpath));
        }
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;
    using Windows.Foundation;

    public enum ToastTemplateType
    {
        ToastImageAndText01,
        ToastImageAndText02,
        ToastImageAndText03,
        ToastImageAndText04,
        ToastText01,
        ToastText02,
        ToastText03,
        ToastText04
    }

    public class ToastDismissedEventArgs
    {
    }

    public class ToastFailedEventArgs
    {
        public Exception ErrorCode { get; internal set; }
    }

    public class ToastNotification
    {
        public XmlDocument Content { get; private set; }

        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;

        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }
    }

    public class ToastNotifier
    {
        private readonly string applicationId;

        internal ToastNotifier(string applicationId)
        {
            this.applicationId = applicationId;
        }

        /// <summary>
        /// Writes the toast's texts to the console.
        /// </summary>
        public void Show(ToastNotification notification)
        {
            var texts = notification.Content.document.GetElementsByTagName("text").Cast<System.Xml.XmlNode>().Select(n => n.InnerText);
            Console.WriteLine("[toast " + applicationId + "] " + string.Join(" / ", texts));
        }
    }

    public static class ToastNotificationManager
    {
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            string name = type.ToString();
            int textCount = name.EndsWith("01") ? 1 : name.EndsWith("02") || name.EndsWith("03") ? 2 : 3;
            string xml = "<toast><visual><binding template=\"" + name + "\">";
            if (name.StartsWith("ToastImage")) xml += "<image id=\"1\" src=\"\"/>";
            for (int i = 1; i <= textCount; i++) xml += "<text id=\"" + i + "\"></text>";
            xml += "</binding></visual></toast>";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }
}
