// Stand-in for mshtml, the IE document model: one document that keeps what was written into it.
using System;
using System.Text;

namespace mshtml
{
	public interface IHTMLDocument2
	{
		void write(params object[] psarray) ;
		void close() ;
	}

	public interface IHTMLDocument3
	{
		IHTMLElement documentElement { get ; }
	}

	public interface IHTMLElement
	{
		string outerHTML { get ; }
	}

	public interface IHTMLElement2
	{
		int scrollTop { get ; set ; }
	}

	public class HTMLDocument : IHTMLDocument2, IHTMLDocument3, IHTMLElement, IHTMLElement2
	{
		private StringBuilder text = new StringBuilder() ;
		private bool closed = false ;

		public void write(params object[] psarray)
		{
			if (closed)
			{
				text.Length = 0 ;
				closed = false ;
			}
			foreach (object part in psarray)
				text.Append(part) ;
		}

		public void close()
		{
			closed = true ;
		}

		public IHTMLElement documentElement
		{
			get { return this ; }
		}

		public string outerHTML
		{
			// This returns the written text exactly as written, while mshtml gives the parsed and
			// normalized element markup.
			get { return text.ToString() ; }
		}

		public int scrollTop { get ; set ; }
	}
}
