// Stand-in for Microsoft.Office.Core: the command bars that hold Visual Studio's menus.
using System;
using System.Collections;

namespace Microsoft.Office.Core
{
	public enum MsoControlType
	{
		msoControlButton = 1,
		msoControlPopup = 10
	}

	public class _CommandBars : IEnumerable
	{
		private ArrayList bars = new ArrayList() ;

		public CommandBar this[object index]
		{
			// An unknown name creates and adds a bar in this stub, while Office throws.
			get
			{
				foreach (CommandBar bar in bars)
					if (bar.Name == (string) index)
						return bar ;
				CommandBar created = new CommandBar((string) index) ;
				bars.Add(created) ;
				return created ;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return bars.GetEnumerator() ;
		}
	}

	public class CommandBar
	{
		public string Name ;
		public CommandBarControls Controls = new CommandBarControls() ;

		public CommandBar(string name)
		{
			Name = name ;
		}
	}

	public class CommandBarControls : ArrayList
	{
		public CommandBarControl Add(object type, object id, object parameter, object before, object temporary)
		{
			CommandBarControl control ;
			if ((MsoControlType) type == MsoControlType.msoControlPopup)
				control = new CommandBarPopup() ;
			else
				control = new CommandBarControl() ;
			Add(control) ;
			return control ;
		}
	}

	public class CommandBarControl
	{
		public string Caption = String.Empty ;
	}

	public class CommandBarPopup : CommandBarControl
	{
		public CommandBar CommandBar = new CommandBar(String.Empty) ;
	}
}
