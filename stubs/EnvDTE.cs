// Stand-in for EnvDTE, Visual Studio's automation model: commands, windows, editor, selection and solution.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Microsoft.Office.Core;
using SHDocVw;

namespace EnvDTE
{
	public enum vsCommandStatus
	{
		vsCommandStatusUnsupported = 0,
		vsCommandStatusSupported = 1,
		vsCommandStatusEnabled = 2
	}

	public enum vsCommandStatusTextWanted
	{
		vsCommandStatusTextWantedNone = 0
	}

	public enum vsCommandExecOption
	{
		vsCommandExecOptionDoDefault = 0
	}

	public enum vsSaveChanges
	{
		vsSaveChangesNo = 2
	}

	public enum vsCommandBarType
	{
		vsCommandBarTypeToolbar = 23
	}

	public class Constants
	{
		public const string vsWindowKindCommandWindow = "{28836128-FC2C-11D2-A433-00C04F72D18A}" ;
	}

	public interface IDTCommandTarget
	{
		void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText) ;
		void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled) ;
	}

	public class AddIn
	{
		public string ProgID ;
		public object Object ;
	}

	public class _DTE
	{
		public object CommandBars = new _CommandBars() ;
		public Commands Commands ;
		public Windows Windows ;
		public ItemOperations ItemOperations ;
		public SelectedItems SelectedItems = new SelectedItems() ;
		public Events Events = new Events() ;
		public Solution Solution ;

		public _DTE(TextWriter output)
		{
			Commands = new Commands((_CommandBars) CommandBars) ;
			Windows = new Windows(new CommandWindow(this)) ;
			ItemOperations = new ItemOperations(output) ;
			Solution = new Solution(Events.SolutionEvents) ;
		}

		public void ExecuteCommand(string CommandName, string CommandArgs)
		{
			if (String.Compare(CommandName, "View.CommandWindow", true) == 0)
			{
				// Only View.CommandWindow is handled here, by showing the command window. Any
				// other name must be a command registered by the add-in, which is run through its
				// QueryStatus and Exec. Visual Studio itself runs any of its commands.
				Windows.Item(Constants.vsWindowKindCommandWindow).Visible = true ;
				return ;
			}
			Command command = Commands.Item(CommandName, -1) ;
			IDTCommandTarget target = (IDTCommandTarget) command.AddIn.Object ;
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported ;
			object commandText = null ;
			target.QueryStatus(command.Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText) ;
			if ((status & vsCommandStatus.vsCommandStatusEnabled) != 0)
			{
				object variantIn = CommandArgs ;
				object variantOut = null ;
				bool handled = false ;
				target.Exec(command.Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantOut, ref handled) ;
			}
		}
	}

	public class Commands
	{
		private ArrayList commands = new ArrayList() ;
		private _CommandBars commandBars ;

		public Commands(_CommandBars commandBars)
		{
			this.commandBars = commandBars ;
		}

		/// <summary>
		/// Tooltip, Bitmap, ContextUIGUIDs and the status flags are ignored in this stub, while
		/// Visual Studio uses them for the tooltip, icon and starting status.
		/// </summary>
		public Command AddNamedCommand(AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue)
		{
			Command command = new Command(AddInInstance, AddInInstance.ProgID + "." + Name, ButtonText) ;
			commands.Add(command) ;
			return command ;
		}

		public Command Item(object index, int ID)
		{
			foreach (Command command in commands)
				if (String.Compare(command.Name, (string) index, true) == 0)
					return command ;
			throw new ArgumentException("Command \"" + index + "\" is not valid.") ;
		}

		public object AddCommandBar(string Name, vsCommandBarType Type, CommandBar CommandBarParent, int Position)
		{
			return commandBars[Name] ;
		}
	}

	public class Command
	{
		public string Name ;
		public object Bindings ;
		internal AddIn AddIn ;
		private string buttonText ;

		internal Command(AddIn addIn, string name, string buttonText)
		{
			AddIn = addIn ;
			Name = name ;
			this.buttonText = buttonText ;
		}

		public object AddControl(object Owner, int Position)
		{
			CommandBarControl control = ((CommandBar) Owner).Controls.Add(MsoControlType.msoControlButton, null, null, Position, null) ;
			control.Caption = buttonText ;
			return control ;
		}
	}

	public class Window
	{
		public bool Visible ;
		public object Object ;
		public Document Document ;

		/// <summary>
		/// SaveChanges is ignored here, and the window is only hidden rather than closed as in
		/// Visual Studio.
		/// </summary>
		public void Close(vsSaveChanges SaveChanges)
		{
			Visible = false ;
		}
	}

	public class Windows
	{
		private Hashtable windows = new Hashtable() ;
		internal WebBrowser Browser ;

		internal Windows(CommandWindow commandWindow)
		{
			Window window = new Window() ;
			window.Object = commandWindow ;
			windows[Constants.vsWindowKindCommandWindow] = window ;
		}

		public Window Item(object index)
		{
			return (Window) windows[index] ;
		}

		/// <summary>
		/// ProgID and Caption are ignored: this stub always hosts its own WebBrowser, while Visual
		/// Studio creates the control named by ProgID.
		/// </summary>
		public Window CreateToolWindow(AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj)
		{
			Window window = new Window() ;
			Browser = new WebBrowser() ;
			window.Object = Browser ;
			windows[GuidPosition] = window ;
			DocObj = Browser ;
			return window ;
		}
	}

	public class Document
	{
		public object Selection ;
	}

	public class TextSelection
	{
		private string fileName ;
		private TextWriter output ;

		internal TextSelection(string fileName, TextWriter output)
		{
			this.fileName = fileName ;
			this.output = output ;
		}

		/// <summary>
		/// This writes the file name, line number and line text to the output instead of moving the
		/// caret, and Select is ignored.
		/// </summary>
		public void GotoLine(int Line, bool Select)
		{
			ShowLine(Line, String.Format("{0}({1}): ", fileName, Line)) ;
		}

		public void MoveToLineAndOffset(int Line, int Offset, bool Extend)
		{
			ShowLine(Line, String.Format("{0}({1},{2}): ", fileName, Line, Offset)) ;
		}

		private void ShowLine(int line, string place)
		{
			output.WriteLine(place + File.ReadAllLines(fileName)[line - 1]) ;
		}
	}

	public class ItemOperations
	{
		private TextWriter output ;

		internal ItemOperations(TextWriter output)
		{
			this.output = output ;
		}

		/// <summary>
		/// ViewKind is ignored, and no editor opens. The call only writes "open" and the name, and
		/// returns a window whose selection prints lines.
		/// </summary>
		public Window OpenFile(string FileName, string ViewKind)
		{
			output.WriteLine("open " + FileName) ;
			Window window = new Window() ;
			window.Document = new Document() ;
			window.Document.Selection = new TextSelection(FileName, output) ;
			return window ;
		}
	}

	public class CommandWindow
	{
		public TextDocument TextDocument = new TextDocument() ;
		private _DTE dte ;

		internal CommandWindow(_DTE dte)
		{
			this.dte = dte ;
		}

		public void SendInput(string Command, bool Execute)
		{
			TextDocument.Text.Append(Command + "\n>") ;
			int space = Command.IndexOf(' ') ;
			if (Execute && space < 0)
				dte.ExecuteCommand(Command, String.Empty) ;
			else if (Execute)
				dte.ExecuteCommand(Command.Substring(0, space), Command.Substring(space + 1)) ;
		}
	}

	public class TextDocument
	{
		internal StringBuilder Text = new StringBuilder(">") ;

		public TextPoint StartPoint
		{
			get { return new EditPoint(this, 0) ; }
		}

		public TextPoint EndPoint
		{
			get { return new EditPoint(this, Text.Length) ; }
		}
	}

	public class TextPoint
	{
		protected TextDocument document ;
		protected int offset ;

		public EditPoint CreateEditPoint()
		{
			return new EditPoint(document, offset) ;
		}
	}

	public class EditPoint : TextPoint
	{
		internal EditPoint(TextDocument document, int offset)
		{
			this.document = document ;
			this.offset = offset ;
		}

		/// <summary>
		/// Here PointOrCount must be an EditPoint, and a count throws InvalidCastException, while
		/// EnvDTE accepts either.
		/// </summary>
		public string GetText(object PointOrCount)
		{
			return document.Text.ToString(offset, ((EditPoint) PointOrCount).offset - offset) ;
		}
	}

	public class SelectedItems : ArrayList
	{
		public SelectedItem Item(object index)
		{
			return (SelectedItem) this[(int) index - 1] ;
		}
	}

	public class SelectedItem
	{
		public ProjectItem ProjectItem ;
		public Project Project ;
	}

	public class ProjectItem
	{
		public Project ContainingProject ;
		private string fileName ;

		internal ProjectItem(Project project, string fileName)
		{
			ContainingProject = project ;
			this.fileName = fileName ;
		}

		public string get_FileNames(short index)
		{
			return fileName ;
		}
	}

	public class Project
	{
		public string FullName ;
		/// <summary>
		/// Kind has the same fixed value for every project in this stub.
		/// </summary>
		public string Kind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" ;
	}

	public delegate void _dispSolutionEvents_OpenedEventHandler() ;
	public delegate void _dispSolutionEvents_QueryCloseSolutionEventHandler(ref bool fCancel) ;

	public class SolutionEvents
	{
		public event _dispSolutionEvents_OpenedEventHandler Opened ;
		public event _dispSolutionEvents_QueryCloseSolutionEventHandler QueryCloseSolution ;

		internal void RaiseOpened()
		{
			if (Opened != null)
				Opened() ;
		}

		internal bool RaiseQueryCloseSolution()
		{
			bool cancel = false ;
			if (QueryCloseSolution != null)
				QueryCloseSolution(ref cancel) ;
			return cancel ;
		}
	}

	public class Events
	{
		public SolutionEvents SolutionEvents = new SolutionEvents() ;
	}

	public class Solution
	{
		public string FullName = String.Empty ;
		public Globals Globals = new Globals() ;
		internal Project Project = new Project() ;
		private SolutionEvents events ;

		internal Solution(SolutionEvents events)
		{
			this.events = events ;
		}

		/// <summary>
		/// This reads the file as name=value lines into Globals instead of a solution. Lines with
		/// no '=' or a leading '=' are skipped.
		/// </summary>
		public void Open(string FileName)
		{
			FullName = FileName ;
			Project.FullName = FileName ;
			Globals = new Globals() ;
			foreach (string line in File.ReadAllLines(FileName))
			{
				int i = line.IndexOf('=') ;
				if (i > 0)
				{
					Globals.set_VariableValue(line.Substring(0, i), line.Substring(i + 1)) ;
					Globals.set_VariablePersists(line.Substring(0, i), true) ;
				}
			}
			events.RaiseOpened() ;
		}

		/// <summary>
		/// SaveFirst is ignored. Unless a handler cancels, the persisted globals are always written
		/// back to the file.
		/// </summary>
		public void Close(bool SaveFirst)
		{
			if (events.RaiseQueryCloseSolution())
				return ;
			StringBuilder text = new StringBuilder() ;
			foreach (string name in (object[]) Globals.VariableNames)
				if (Globals.get_VariablePersists(name))
					text.Append(name + "=" + Globals.get_VariableValue(name) + "\n") ;
			File.WriteAllText(FullName, text.ToString()) ;
		}
	}

	public class Globals
	{
		private StringDictionary values = new StringDictionary() ;
		private StringDictionary persists = new StringDictionary() ;

		public object get_VariableValue(string Name)
		{
			return values[Name] ;
		}

		public void set_VariableValue(string Name, object Value)
		{
			values[Name] = (string) Value ;
		}

		public bool get_VariablePersists(string Name)
		{
			return persists.ContainsKey(Name) ;
		}

		public void set_VariablePersists(string Name, bool Value)
		{
			if (Value)
				persists[Name] = Name ;
			else
				persists.Remove(Name) ;
		}

		public object VariableNames
		{
			get
			{
				object[] names = new object[values.Count] ;
				values.Keys.CopyTo(names, 0) ;
				return names ;
			}
		}
	}
}
