using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using EnvDTE;

namespace WebReports
{
	/// <summary>An xml file transformed by an xslt, shown as text or as the page itself.</summary>
	public class ReportXSLT : Report
	{
		public override int Arguments
		{
			get { return 2 ; }
		}

		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			XslCompiledTransform transform = new XslCompiledTransform() ;
			StringWriter result = new StringWriter() ;
			string fileName = args[0] ;
			try
			{
				// Mono fails on a stylesheet that is not well-formed: parse it first to get the XmlException.
				new XmlDocument().Load(args[0]) ;
				transform.Load(args[0]) ;
				fileName = args[1] ;
				transform.Transform(args[1], null, result) ;
			}
			catch (XmlException e)
			{
				e.HelpLink = Link("file", "file", fileName, "line", e.LineNumber, "pos", e.LinePosition) ;
				throw ;
			}
			catch (XsltException e)
			{
				e.HelpLink = Link("file", "file", fileName, "line", e.LineNumber, "pos", e.LinePosition) ;
				throw ;
			}
			if (args.Length > 2 && args[2] == "html")
			{
				html.Write(result.ToString()) ;
				return ;
			}
			WriteHead(html, "Xslt Transformation of " + args[1]) ;
			html.WriteLine(Anchor(Link("transform", "xslt", args[0], "xml", args[1], "html", "true"), "Show as HTML")) ;
			html.WriteLine("<pre>{0}</pre>", HttpUtility.HtmlEncode(result.ToString())) ;
			WriteTail(html) ;
		}
	}
}
