/*
 * Wraps two Visual Studio automation calls: one makes a toolbar command bar, and the other fetches
 * or registers a named command of the add-in, then sets its key bindings and puts a button for it
 * on each given bar. A command that is already registered is reused, not added again.
 */
using System;
using EnvDTE;
using Microsoft.Office.Core;

namespace WebReports
{
	/// <summary>Registers the add-in's commands and puts them into command bars.</summary>
	public class CommandHelper
	{
		public static CommandBar AddCommandBar(_DTE dte, string name)
		{
			return (CommandBar) dte.Commands.AddCommandBar(name, vsCommandBarType.vsCommandBarTypeToolbar, null, 1) ;
		}

		public static Command AddCommand(_DTE dte, AddIn addIn, string name, int bitmap, string caption, string tooltip, string bindings, CommandBar[] bars)
		{
			Command command ;
			try
			{
				// Commands.Item throws ArgumentException for a name that is not registered, and
				// the catch below uses that to register the command.
				command = dte.Commands.Item(addIn.ProgID + "." + name, -1) ;
			}
			catch (ArgumentException)
			{
				object[] contextGuids = new object[] { } ;
				command = dte.Commands.AddNamedCommand(addIn, name, caption, tooltip, true, bitmap, ref contextGuids, (int) vsCommandStatus.vsCommandStatusSupported + (int) vsCommandStatus.vsCommandStatusEnabled) ;
			}
			// A null or empty bindings string leaves any existing bindings as they are.
			if (bindings != null && bindings.Length > 0)
				command.Bindings = bindings ;
			// Null bars are skipped. Position 1 puts the button first on each bar.
			foreach (CommandBar bar in bars)
				if (bar != null)
					command.AddControl(bar, 1) ;
			return command ;
		}
	}
}
