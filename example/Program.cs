using System;
using System.Linq;
using System.Windows.Forms;
using OpcXmlDaTagProvider;
using TagSourceLibrary;
using TagSourceLibrary.Data;

namespace Host
{
	/// <summary>
	/// Does the host program's part: opens a source's settings dialog, or reads the source's tags
	/// through the provider's TagsSourceBase class, found by reflection as a host finds a plug-in's.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length != 3 || (args[0] != "config" && args[0] != "tags"))
			{
				Console.WriteLine("Usage: Host.exe config|tags CONFIGPATH SOURCE");
				return 1;
			}

			if (args[0] == "config")
			{
				using (FormConfig form = new FormConfig(args[1], args[2], "en", false))
				{
					Console.WriteLine(form.ShowDialog() == DialogResult.OK ? "OK" : "Cancel");
				}

				return 0;
			}

			Type type = typeof(FormConfig).Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(TagsSourceBase)));
			TagsSourceBase source = (TagsSourceBase)Activator.CreateInstance(type);
			source.ConfigPath = args[1];
			source.SourceName = args[2];

			if (source.Config == null)
			{
				Console.WriteLine("Source " + args[2] + " is not in OpcXmlDa.ini");
				return 1;
			}

			foreach (Tag tag in source.Tags)
			{
				Console.WriteLine(String.Join("\t", tag.BrowseName, tag.Type, tag.Size, tag.CommUrl));
			}

			return 0;
		}
	}
}
