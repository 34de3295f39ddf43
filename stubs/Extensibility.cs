// Stand-in for Visual Studio's Extensibility library: the add-in interface that devenv calls.
using System;

namespace Extensibility
{
	/// <summary>
	/// Only three of the library's connect modes are declared here.
	/// </summary>
	public enum ext_ConnectMode
	{
		ext_cm_AfterStartup = 0,
		ext_cm_Startup = 1,
		ext_cm_UISetup = 5
	}

	public enum ext_DisconnectMode
	{
		ext_dm_HostShutdown = 0
	}

	public interface IDTExtensibility2
	{
		void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom) ;
		void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom) ;
		void OnAddInsUpdate(ref Array custom) ;
		void OnStartupComplete(ref Array custom) ;
		void OnBeginShutdown(ref Array custom) ;
	}
}
