/*
 * Tests the provider end to end against a fresh config folder per test. Folder writes the Server
 * address space as server.xml, a server list naming it, and an OpcXmlDa.ini built from the test's
 * text. Dialog tests open FormConfig through Run, which runs the test's steps once the form is
 * shown and rethrows any failure after it closes. Answer plays the user in any dialog FormConfig
 * opens. Tag tests set ConfigPath and SourceName on TagsSource, then read Config and Tags, in the
 * order TagsSourceBase asks of the host. Parallel runs are off so that Answer's search of
 * Application.OpenForms sees only one test's forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpcXmlDaTagProvider.Tests
{
	/// <summary>
	/// The provider's jobs, run through FormConfig, OpcXmlDaConfig and TagsSource as the host joins them.
	/// </summary>
	public class ProviderTests
	{
		/// <summary>
		/// Name attributes give the browse path and ItemName the server address, so "Pump (main)",
		/// the Valve[n] items and the Line branch outside Tank1 each drive one expectation in the
		/// tag tests.
		/// </summary>
		private const string Server = @"<Server>
	<Branch Name=""Tank 1"" ItemName=""Tank1"">
		<Item Name=""Level"" ItemName=""Tank1.Level"" Type=""System.Double"" />
		<Item Name=""Valve[0]"" ItemName=""Tank1.Valve[0]"" Type=""System.Boolean"" />
		<Item Name=""Valve[1]"" ItemName=""Tank1.Valve[1]"" Type=""System.Boolean"" />
		<Item Name=""Valve[2]"" ItemName=""Tank1.Valve[2]"" Type=""System.Boolean"" />
		<Branch Name=""Pump (main)"" ItemName=""Tank1.Pump"">
			<Item Name=""Recipe"" ItemName=""Tank1.Pump.Recipe"" Type=""System.UInt16"" Size=""4"" />
			<Item Name=""Hours"" ItemName=""Tank1.Pump.Hours"" Type=""System.Int64"" />
		</Branch>
	</Branch>
	<Branch Name=""Line"" ItemName=""Line"">
		<Item Name=""Speed"" ItemName=""Line.Speed"" Type=""System.Single"" />
	</Branch>
</Server>";

		/// <summary>
		/// A new config folder with the example server in its server list and the given OpcXmlDa.ini.
		/// </summary>
		private static string Folder(string ini)
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "server.xml"), Server);
			// The list line is the same full path that OPCServer gets, because SetConfig accepts a
			// server only when it appears verbatim among the list's lines.
			File.WriteAllText(Path.Combine(folder, "OpcXmlDaServers.txt"), Path.Combine(folder, "server.xml") + "\n");
			// Replace is case-sensitive, so only the SERVER placeholder changes and the OPCServer
			// key is left as written.
			File.WriteAllText(Path.Combine(folder, "OpcXmlDa.ini"), ini.Replace("SERVER", Path.Combine(folder, "server.xml")));
			return folder;
		}

		private static T Find<T>(Form form, string name) where T : Control
		{
			// Searches nested controls as well; a missing name throws rather than returning null.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Shows the dialog modally, runs the steps once it is shown, and returns how it was closed.
		/// </summary>
		private static DialogResult Run(FormConfig form, Action steps)
		{
			// The steps run inside Shown because ShowDialog blocks until the form closes.
			ExceptionDispatchInfo error = null;
			form.Shown += (sender, e) =>
			{
				try
				{
					steps();
				}
				catch (Exception exception)
				{
					// Closing on failure ends the modal loop instead of leaving the test waiting,
					// and Capture keeps the assertion's own stack trace for the rethrow below.
					error = ExceptionDispatchInfo.Capture(exception);
					form.Close();
				}
			};
			DialogResult result = form.ShowDialog();
			error?.Throw();
			return result;
		}

		/// <summary>
		/// Answers the next dialog that opens over FormConfig as a user would: fills its field and clicks OK.
		/// </summary>
		private static Timer Answer(string text)
		{
			// A WinForms timer ticks on the UI thread, so it still fires inside the nested
			// dialog's modal loop while the button click that opened that dialog is blocked. It
			// stops itself after the first answer; with no dialog it keeps polling until it is
			// disposed.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (sender, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is FormConfig));
				if (dialog != null)
				{
					timer.Stop();
					dialog.Controls.OfType<ComboBox>().Single().Text = text;
					((Button)dialog.AcceptButton).PerformClick();
				}
			};
			timer.Start();
			return timer;
		}

		[Fact]
		public void SettingsShowTheStoredValuesAndOkWritesAllFive()
		{
			string folder = Folder("[S]\nOPCServer=SERVER\nRootNode=Tank1\nOPCUAPublishRate=500\nOPCUAGroupSize=3\nOPCDAUseArrayIndexInBrowsePath=True\n");
			FormConfig form = new FormConfig(folder, "S", "en", false);

			DialogResult result = Run(form, () =>
			{
				Assert.Equal(Path.Combine(folder, "server.xml"), Find<ComboBox>(form, "comboBoxServers").SelectedItem);
				Assert.Equal("Tank1", Find<TextBox>(form, "textBoxRootNodeOrView").Text);
				Assert.Equal(500, Find<NumericUpDown>(form, "publishRateField").Value);
				Assert.Equal(3, Find<NumericUpDown>(form, "groupSizeField").Value);
				Assert.True(Find<CheckBox>(form, "checkUseArrayIndexInBrowsePath").Checked);
				Assert.True(Find<Button>(form, "buttonOK").Enabled);

				// A publish rate typed beyond the int range is taken at the next spin and held to the largest int.
				NumericUpDown publishRate = Find<NumericUpDown>(form, "publishRateField");
				publishRate.Text = "3000000000";
				// UserEdit is non-public; setting it marks Text as typed, so UpButton parses it
				// first. 3000000000 exceeds 2147483647, hence the expected int.MaxValue.
				typeof(UpDownBase).GetProperty("UserEdit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(publishRate, true);
				publishRate.UpButton();
				Assert.Equal(int.MaxValue, publishRate.Value);

				publishRate.Value = 250;
				Find<NumericUpDown>(form, "groupSizeField").Value = 7;
				Find<CheckBox>(form, "checkUseArrayIndexInBrowsePath").Checked = false;
				Find<Button>(form, "buttonOK").PerformClick();
			});

			OpcXmlDaConfig config = new OpcXmlDaConfig(folder, "S");
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal(Path.Combine(folder, "server.xml"), config.Server);
			Assert.Equal("Tank1", config.RootNode);
			Assert.Equal(250, config.PublishRate);
			Assert.Equal(7, config.GroupSize);
			Assert.False(config.UseArrayIndexInBrowsePath);
		}

		[Fact]
		public void NewSourceOpensWithTheDefaultsAndCancelWritesNothing()
		{
			string folder = Folder("[Other]\nRootNode=Line\n");
			FormConfig form = new FormConfig(folder, "S", "en", false);

			DialogResult result = Run(form, () =>
			{
				Assert.Equal("", Find<TextBox>(form, "textBoxRootNodeOrView").Text);
				Assert.Equal(1000, Find<NumericUpDown>(form, "publishRateField").Value);
				Assert.Equal(0, Find<NumericUpDown>(form, "groupSizeField").Value);
				Assert.False(Find<CheckBox>(form, "checkUseArrayIndexInBrowsePath").Checked);

				Find<NumericUpDown>(form, "groupSizeField").Value = 7;
				Find<Button>(form, "ButtonCancel").PerformClick();
			});

			Assert.Equal(DialogResult.Cancel, result);
			// The file is compared byte for byte, so Cancel must not rewrite it, even with the
			// same content.
			Assert.Equal("[Other]\nRootNode=Line\n", File.ReadAllText(Path.Combine(folder, "OpcXmlDa.ini")));
		}

		[Fact]
		public void DisableOkDisablesOk()
		{
			// Checked without showing the form: the disable flag alone must take effect in the
			// constructor.
			FormConfig form = new FormConfig(Folder(""), "S", "en", true);

			Assert.False(Find<Button>(form, "buttonOK").Enabled);
		}

		[Fact]
		public void AddServerAddsTheUrlAndReloadsTheList()
		{
			string folder = Folder("");
			FormConfig form = new FormConfig(folder, "S", "en", false);

			Run(form, () =>
			{
				// Answer starts before the click because PerformClick doesn't return until the Add
				// server dialog closes.
				Answer("/tmp/new.xml");
				Find<Button>(form, "AddServer").PerformClick();

				Assert.Contains("/tmp/new.xml", Find<ComboBox>(form, "comboBoxServers").Items.Cast<string>());
				form.Close();
			});
		}

		[Fact]
		public void BrowseShowsThePickedBranchAndOkSavesIt()
		{
			string folder = Folder("[S]\nOPCServer=SERVER\n");
			FormConfig form = new FormConfig(folder, "S", "en", false);

			Run(form, () =>
			{
				Answer("Tank1.Pump");
				Find<Button>(form, "buttonRootNodeOrView").PerformClick();

				Assert.Equal("Tank1.Pump", Find<TextBox>(form, "textBoxRootNodeOrView").Text);
				Find<Button>(form, "buttonOK").PerformClick();
			});

			Assert.Equal("Tank1.Pump", new OpcXmlDaConfig(folder, "S").RootNode);
		}

		[Fact]
		public void BrowseWithNoServerChosenDoesNothing()
		{
			string folder = Folder("[S]\nRootNode=Line\n");
			// With no list, GetServerList returns "", so no server can be selected and Browse has
			// nothing to connect to.
			File.Delete(Path.Combine(folder, "OpcXmlDaServers.txt"));
			FormConfig form = new FormConfig(folder, "S", "en", false);

			Run(form, () =>
			{
				// Disposing the timer after the click stops it in case no dialog opened, so it
				// can't answer a later one; the root node must stay "Line".
				using (Answer("Tank1"))
				{
					Find<Button>(form, "buttonRootNodeOrView").PerformClick();
				}

				Assert.Equal("Line", Find<TextBox>(form, "textBoxRootNodeOrView").Text);
				form.Close();
			});
		}

		[Fact]
		public void ConfigIsNullForASourceTheFileLacks()
		{
			string folder = Folder("[S]\nOPCServer=SERVER\n");

			// No [T] section in the file gives a null Config, the case Program reports as a source
			// missing from OpcXmlDa.ini.
			Assert.Null(new TagsSource { ConfigPath = folder, SourceName = "T" }.Config);
			Assert.NotNull(new TagsSource { ConfigPath = folder, SourceName = "S" }.Config);
		}

		[Fact]
		public void TagsFoldArraysCleanNamesAndMapTypesBelowTheRootNode()
		{
			TagsSource source = new TagsSource { ConfigPath = Folder("[S]\nOPCServer=SERVER\nRootNode=Tank1\n"), SourceName = "S" };
			Assert.NotNull(source.Config);

			string[] tags = source.Tags.Select(t => String.Join(" ", t.BrowseName, t.Type, t.Size, t.CommUrl)).ToArray();

			// RootNode Tank1 leaves out Line.Speed. Valve[0..2] fold into one Bool tag of size 3
			// whose address drops the index, "Pump (main)" loses its space and brackets, UInt16
			// maps to Integer keeping Size 4, Int64 to String and Double to Real.
			Assert.Equal(new[]
			{
				"Tank1.Level Real 0 OPCXMLDA://S/Tank1.Level",
				"Tank1.Valve Bool 3 OPCXMLDA://S/Tank1.Valve",
				"Tank1.Pumpmain.Recipe Integer 4 OPCXMLDA://S/Tank1.Pump.Recipe",
				"Tank1.Pumpmain.Hours String 0 OPCXMLDA://S/Tank1.Pump.Hours",
			}, tags);
		}

		[Fact]
		public void TagsOfASourceWhoseServerIsNotListedAreNone()
		{
			string folder = Folder("[S]\nOPCServer=/tmp/unlisted.xml\n");
			TagsSource source = new TagsSource { ConfigPath = folder, SourceName = "S" };
			Assert.NotNull(source.Config);

			// The server is missing from the list, so SetConfig fails and the read yields no tags.
			Assert.Empty(source.Tags);

			// Tags from an earlier read are not returned once the server can't be applied.
			new OpcXmlDaConfig(folder, "S").Server = Path.Combine(folder, "server.xml");
			// No RootNode is set here, so all five items count: four below Tank1 plus Line.Speed.
			// Each read of Tags picks up the file's current server.
			Assert.Equal(5, source.Tags.Length);
			new OpcXmlDaConfig(folder, "S").Server = "/tmp/unlisted.xml";
			Assert.Empty(source.Tags);
		}
	}
}
