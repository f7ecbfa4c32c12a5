// Stand-in for Sgml.SgmlReader, the HTML-to-XML reader that GetFeedback calls: no SgmlReader
// package is served here. It holds only the members GetFeedback uses and hands the HTML parsing
// to the HtmlAgilityPack package.
using System.IO;
using System.Xml;
using HtmlAgilityPack;

namespace Sgml
{
	public class SgmlReader : XmlTextReader
	{
		private TextReader _InputStream;
		/// <summary>
		/// The HTML to read.
		/// </summary>
		public TextReader InputStream
		{
			get { return _InputStream; }
			set { _InputStream = value; }
		}

		public SgmlReader()
		{
		}

		/// <summary>
		/// Returns the HTML as one well-formed XML element: unclosed tags closed, entities made
		/// XML-safe and element names in lower case.
		/// </summary>
		public override string ReadOuterXml()
		{
			HtmlDocument html = new HtmlDocument();
			html.OptionOutputAsXml = true;
			html.Load(_InputStream);
			HtmlNode root = html.DocumentNode.SelectSingleNode("*");
			// Entities such as &nbsp; become the characters they stand for, which the XML output
			// escapes where it must.
			foreach (HtmlNode node in root.DescendantsAndSelf())
			{
				if (node.NodeType == HtmlNodeType.Text)
				{ ((HtmlTextNode)node).Text = HtmlEntity.DeEntitize(node.InnerText); }
			}
			StringWriter writer = new StringWriter();
			root.WriteTo(writer);
			return writer.ToString();
		}
	}
}
