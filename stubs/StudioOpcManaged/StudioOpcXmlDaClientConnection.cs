// Stands in for the OPC XML-DA client library, which can't be had here: a connection that reads the
// server's address space from its XML file (Branch and Item elements), and the library's dialogs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace StudioOpcManaged
{
	/// <summary>
	/// A connection that keeps the address space of the server that SetConfig loaded.
	/// </summary>
	internal class StudioOpcXmlDaClientConnection : IStudioOpcClientConnection
	{
		private XDocument _addressSpace;

		/// <summary>
		/// True when the server is in the config folder's list and its address space loads.
		/// </summary>
		public bool SetConfig(string configPath, string server, object settings)
		{
			try
			{
				if (!StudioOpcXmlDaFactory.GetServerList(configPath).Split('\t').Contains(server))
				{
					return false;
				}

				this._addressSpace = XDocument.Load(server);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Asks for a server URL and adds it to the server list once.
		/// </summary>
		public void ConfigServer(IWin32Window owner, string configPath, string server)
		{
			using (FieldDialog dialog = new FieldDialog("Add server", server))
			{
				string[] servers = StudioOpcXmlDaFactory.GetServerList(configPath).Split('\t');

				if (dialog.ShowDialog(owner) == DialogResult.OK && dialog.Field.Text != "" && !servers.Contains(dialog.Field.Text))
				{
					File.AppendAllText(StudioOpcXmlDaFactory.ServerListFile(configPath), dialog.Field.Text + Environment.NewLine);
				}
			}
		}

		/// <summary>
		/// Lets the user pick one of the branches below startNode; OK sets rootNode to its ItemName.
		/// </summary>
		public bool Browse(IWin32Window owner, string startNode, ref string rootNode, ref string view, bool branchesOnly)
		{
			using (FieldDialog dialog = new FieldDialog("Browse", ""))
			{
				dialog.Field.DropDownStyle = ComboBoxStyle.DropDownList;
				dialog.Field.Items.AddRange(this.FindBranch(startNode).Descendants("Branch").Select(b => (string)b.Attribute("ItemName")).ToArray());

				if (dialog.ShowDialog(owner) != DialogResult.OK || dialog.Field.SelectedItem == null)
				{
					return false;
				}

				rootNode = dialog.Field.Text;
				return true;
			}
		}

		/// <summary>
		/// Adds (ItemName, the Names from the top joined by '.', Type, Size) for each item at any depth
		/// below the branch startNode.
		/// </summary>
		public void BrowseItems(string startNode, string rootNode, ref List<Tuple<String, String, Type, int>> items)
		{
			foreach (XElement item in this.FindBranch(startNode).Descendants("Item"))
			{
				string path = String.Join(".", item.AncestorsAndSelf().Reverse().Skip(1).Select(e => (string)e.Attribute("Name")));

				items.Add(Tuple.Create((string)item.Attribute("ItemName"), path, Type.GetType((string)item.Attribute("Type"), true), (int?)item.Attribute("Size") ?? 0));
			}
		}

		/// <summary>
		/// The branch with that ItemName; "" is the top.
		/// </summary>
		private XElement FindBranch(string itemName)
		{
			XElement top = this._addressSpace.Root;

			return itemName == "" ? top : top.Descendants("Branch").First(b => (string)b.Attribute("ItemName") == itemName);
		}
	}

	/// <summary>
	/// A small dialog with one field, typed into or picked from its list, and OK and Cancel.
	/// </summary>
	internal class FieldDialog : Form
	{
		public ComboBox Field = new ComboBox();

		public FieldDialog(string title, string text)
		{
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(230, 40, 80, 23) };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(320, 40, 80, 23) };

			this.Field.Bounds = new Rectangle(10, 10, 390, 21);
			this.Field.Text = text;
			this.Controls.AddRange(new Control[] { this.Field, ok, cancel });
			this.AcceptButton = ok;
			this.CancelButton = cancel;
			this.ClientSize = new Size(410, 73);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = title;
		}
	}
}
