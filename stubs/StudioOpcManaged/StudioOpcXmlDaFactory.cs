// Stands in for the OPC XML-DA client library, which can't be had here. A server is an XML file
// that describes its address space, and the server's URL is that file's path or file: URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace StudioOpcManaged
{
	/// <summary>
	/// A connection to one OPC XML-DA server.
	/// </summary>
	public interface IStudioOpcClientConnection
	{
		bool SetConfig(string configPath, string server, object settings);

		void ConfigServer(IWin32Window owner, string configPath, string server);

		bool Browse(IWin32Window owner, string startNode, ref string rootNode, ref string view, bool branchesOnly);

		void BrowseItems(string startNode, string rootNode, ref List<Tuple<String, String, Type, int>> items);
	}

	/// <summary>
	/// Reads the server list, OpcXmlDaServers.txt in the config folder, and creates connections.
	/// </summary>
	public class StudioOpcXmlDaFactory
	{
		/// <summary>
		/// The configured server URLs joined by tabs, or "" where there is no list.
		/// </summary>
		public static string GetServerList(string configPath)
		{
			string fileName = ServerListFile(configPath);

			return File.Exists(fileName) ? String.Join("\t", File.ReadAllLines(fileName)) : "";
		}

		internal static string ServerListFile(string configPath)
		{
			return Path.Combine(configPath, "OpcXmlDaServers.txt");
		}

		public IStudioOpcClientConnection Create(string configPath, string server)
		{
			return new StudioOpcXmlDaClientConnection();
		}
	}
}
