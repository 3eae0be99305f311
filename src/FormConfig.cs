/*
 * Edits one source's OPC XML-DA settings in a modal dialog. The constructor loads an
 * OpcXmlDaConfig, and InitializeControls copies its stored values into the controls. Each
 * control's change handler mirrors its value into a private field, and only buttonOK_Click writes
 * those fields back through the config setters. The server list comes from StudioOpcXmlDaFactory
 * as one tab-separated string. The two small buttons open the connection's own server-setup and
 * browse dialogs, then refresh the controls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TagSourceLibrary.Config;
using StudioOpcManaged;

namespace OpcXmlDaTagProvider
{
	public class FormConfig : Form
	{
		/// <summary>
		/// Created in the constructor and read by the handlers that need the config path or stored
		/// values, so it must exist before InitializeControls runs.
		/// </summary>
		private OpcXmlDaConfig _config;
		/// <summary>
		/// Working copies of the settings, filled by the control event handlers and written to
		/// _config only on OK, so Cancel leaves the stored settings untouched.
		/// </summary>
		private bool _useArrayIndexInBrowsePath;
		private int _publishRate;
		private int _groupSize;
		private String _server;
		private String _rootNode;

		/// <summary>
		/// disableOk only greys the OK button, and the controls stay editable. Any failure, such as
		/// a stored value outside a NumericUpDown's range, is rethrown wrapped with the original as
		/// the inner exception.
		/// </summary>
		public FormConfig(string configPath, string source, string language, bool disableOk)
		{
			try
			{
				// These defaults match the config's read fallbacks. A control whose loaded value
				// equals its initial value raises no change event, so its field keeps this
				// default.
				this._useArrayIndexInBrowsePath = false;
				this._publishRate = 1000;
				this._groupSize = 0;
				this._server = "";
				this._rootNode = "";

				// The controls must exist before buttonOK is touched and before InitializeControls
				// fills them.
				this.InitializeComponent();
				this.buttonOK.Enabled = !disableOk;

				this._config = new OpcXmlDaConfig(configPath, source);

				this.InitializeControls();
			}
			catch (Exception e)
			{
				throw new Exception("Exception in FormConfig::FormConfig", e);
			}
		}

		private string[] GetServerList()
		{
			String serverList = StudioOpcXmlDaFactory.GetServerList(this._config.ConfigPath);
			// An empty string still splits into one empty entry, which then appears as a blank
			// item in the combo box.
			return serverList.Split('\t');
		}

		public void InitializeControls()
		{
			try
			{
				FillServerList();

				// Setting these control values raises their change handlers, which copy the values
				// into the private fields.
				this.textBoxRootNodeOrView.Text = this._config.RootNode;

				this.groupSizeField.Value = this._config.GroupSize;

				this.publishRateField.Value = this._config.PublishRate;

				this.checkUseArrayIndexInBrowsePath.Checked = this._config.UseArrayIndexInBrowsePath;
			}
			catch (Exception e)
			{
				throw new Exception("Exception in FormConfig::InitializeControls", e);
			}
		}

		private void FillServerList(bool update = false)
		{
			this.comboBoxServers.Items.Clear();

			String[] listOfServers = GetServerList();

			foreach (String entry in listOfServers)
			{
				this.comboBoxServers.Items.Add(entry);
			}

			// A source with no stored server, such as a new one, gets the first server. Otherwise
			// FindStringExact matches the whole name, ignoring case, and returns -1 when nothing
			// matches, which leaves no selection and _server empty.
			String server = this._config.Server;
			this.comboBoxServers.SelectedIndex = server == "" ? this.comboBoxServers.FindString("") : this.comboBoxServers.FindStringExact(server);

			// Only the call made after adding a server passes update, so the combo box repaints at
			// once.
			if(update)
			{
				this.comboBoxServers.Update();
			}
		}

		private void FormConfig_Load(object sender, EventArgs e)
		{
			// Replaces the FixedDialog style set in InitializeComponent once the form loads.
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Each setter writes straight to the source's stored settings, so all five values are
			// saved here before the dialog closes with OK.
			this._config.RootNode = this._rootNode;
			this._config.Server = this._server;

			this._config.PublishRate = this._publishRate;
			this._config.GroupSize = this._groupSize;

			this._config.UseArrayIndexInBrowsePath = this._useArrayIndexInBrowsePath;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void ButtonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void comboBoxServers_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.comboBoxServers.SelectedItem != null)
			{
				this._server = this.comboBoxServers.SelectedItem.ToString();
			}
		}

		private void textBoxRootNodeOrView_TextChanged(object sender, EventArgs e)
		{
			this._rootNode = this.textBoxRootNodeOrView.Text;
		}

		private void buttonRootNodeOrView_Click(object sender, EventArgs e)
		{
			try
			{
				String configPath = this._config.ConfigPath;
				// With no server selected, SelectedItem is null and this call throws. The empty
				// catch then ends the click with nothing changed.
				String server = this.comboBoxServers.SelectedItem.ToString();

				// A new connection is built on each click. If SetConfig or Browse returns false,
				// the root node keeps its previous value.
				IStudioOpcClientConnection studioOpcXmlDaClientConnection = new StudioOpcXmlDaFactory().Create(configPath, server);

				if (!studioOpcXmlDaClientConnection.SetConfig(configPath, server, null))
				{
					return;
				}

				String rootNode = "";
				String view = "";

				// Browse opens a dialog owned by this form and returns the chosen node through
				// rootNode. The view it returns is not used.
				if (!studioOpcXmlDaClientConnection.Browse(NativeWindow.FromHandle(this.Handle), "", ref rootNode, ref view, true))
				{
					return;
				}

				this._rootNode = rootNode;
				// Setting Text also raises TextChanged, which stores the same value in _rootNode
				// again.
				this.textBoxRootNodeOrView.Text = this._rootNode;

				this.textBoxRootNodeOrView.Update();
			}
			catch (Exception) 
			{
			}
		}

		private void AddServer_Click(object sender, EventArgs e)
		{
			String configPath = this._config.ConfigPath;

			IStudioOpcClientConnection studioOpcXmlDaClientConnection = new StudioOpcXmlDaFactory().Create(configPath, string.Empty);
			// Opens the connection's server setup with an empty server name, then reloads the
			// list. The selection goes back to the server stored in the config, not to the one
			// just added.
			studioOpcXmlDaClientConnection.ConfigServer(NativeWindow.FromHandle(this.Handle), configPath, string.Empty);

			this.FillServerList(true);
		}

		private void publishRateField_ValueChanged(object sender, EventArgs e)
		{
			// Convert.ToInt32 rounds a decimal to the nearest whole number, with halves going to
			// even (2.5 gives 2). Writing the result back keeps the control equal to the field.
			this._publishRate = Convert.ToInt32(this.publishRateField.Value);
			this.publishRateField.Value = this._publishRate;

			this.publishRateField.Update();
		}

		private void groupSizeField_ValueChanged(object sender, EventArgs e)
		{
			// Rounds the same way as the publish rate. This control keeps NumericUpDown's default
			// range, so group sizes run from 0 to 100.
			this._groupSize = Convert.ToInt32(this.groupSizeField.Value);
			this.groupSizeField.Value = this._groupSize;

			this.groupSizeField.Update();
		}

		private void checkUseArrayIndexInBrowsePath_CheckedChanged(object sender, EventArgs e)
		{
			this._useArrayIndexInBrowsePath = this.checkUseArrayIndexInBrowsePath.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkUseArrayIndexInBrowsePath = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupSizeField = new System.Windows.Forms.NumericUpDown();
			this.publishRateField = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.AddServer = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonRootNodeOrView = new System.Windows.Forms.Button();
			this.textBoxRootNodeOrView = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBoxServers = new System.Windows.Forms.ComboBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupSizeField)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.publishRateField)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.checkUseArrayIndexInBrowsePath);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.groupSizeField);
			this.groupBox1.Controls.Add(this.publishRateField);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.AddServer);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.buttonRootNodeOrView);
			this.groupBox1.Controls.Add(this.textBoxRootNodeOrView);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.comboBoxServers);
			this.groupBox1.Location = new System.Drawing.Point(10, 10);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
			this.groupBox1.Size = new System.Drawing.Size(750, 140);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Configuration";
			// 
			// checkUseArrayIndexInBrowsePath
			// 
			this.checkUseArrayIndexInBrowsePath.AutoSize = true;
			this.checkUseArrayIndexInBrowsePath.Location = new System.Drawing.Point(514, 48);
			this.checkUseArrayIndexInBrowsePath.Name = "checkUseArrayIndexInBrowsePath";
			this.checkUseArrayIndexInBrowsePath.Size = new System.Drawing.Size(189, 17);
			this.checkUseArrayIndexInBrowsePath.TabIndex = 19;
			this.checkUseArrayIndexInBrowsePath.Text = "Use array index in the browse path";
			this.checkUseArrayIndexInBrowsePath.UseVisualStyleBackColor = true;
			this.checkUseArrayIndexInBrowsePath.CheckedChanged += new System.EventHandler(this.checkUseArrayIndexInBrowsePath_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(41, 83);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 13);
			this.label1.TabIndex = 18;
			this.label1.Text = "Group size:";
			// 
			// groupSizeField
			// 
			this.groupSizeField.Location = new System.Drawing.Point(103, 79);
			this.groupSizeField.Name = "groupSizeField";
			this.groupSizeField.Size = new System.Drawing.Size(250, 20);
			this.groupSizeField.TabIndex = 17;
			this.groupSizeField.ValueChanged += new System.EventHandler(this.groupSizeField_ValueChanged);
			// 
			// publishRateField
			// 
			this.publishRateField.Location = new System.Drawing.Point(103, 47);
			this.publishRateField.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.publishRateField.Name = "publishRateField";
			this.publishRateField.Size = new System.Drawing.Size(250, 20);
			this.publishRateField.TabIndex = 15;
			this.publishRateField.ValueChanged += new System.EventHandler(this.publishRateField_ValueChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(17, 51);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(84, 13);
			this.label4.TabIndex = 16;
			this.label4.Text = "Publish rate(ms):";
			// 
			// AddServer
			// 
			this.AddServer.Location = new System.Drawing.Point(709, 14);
			this.AddServer.Name = "AddServer";
			this.AddServer.Size = new System.Drawing.Size(30, 20);
			this.AddServer.TabIndex = 10;
			this.AddServer.Text = "+";
			this.AddServer.UseVisualStyleBackColor = true;
			this.AddServer.Click += new System.EventHandler(this.AddServer_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(60, 18);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(41, 13);
			this.label2.TabIndex = 9;
			this.label2.Text = "Server:";
			// 
			// buttonRootNodeOrView
			// 
			this.buttonRootNodeOrView.Location = new System.Drawing.Point(709, 111);
			this.buttonRootNodeOrView.Name = "buttonRootNodeOrView";
			this.buttonRootNodeOrView.Size = new System.Drawing.Size(30, 20);
			this.buttonRootNodeOrView.TabIndex = 6;
			this.buttonRootNodeOrView.Text = "...";
			this.buttonRootNodeOrView.UseVisualStyleBackColor = true;
			this.buttonRootNodeOrView.Click += new System.EventHandler(this.buttonRootNodeOrView_Click);
			// 
			// textBoxRootNodeOrView
			// 
			this.textBoxRootNodeOrView.Location = new System.Drawing.Point(103, 111);
			this.textBoxRootNodeOrView.Margin = new System.Windows.Forms.Padding(2);
			this.textBoxRootNodeOrView.Name = "textBoxRootNodeOrView";
			this.textBoxRootNodeOrView.ReadOnly = true;
			this.textBoxRootNodeOrView.Size = new System.Drawing.Size(600, 20);
			this.textBoxRootNodeOrView.TabIndex = 5;
			this.textBoxRootNodeOrView.TextChanged += new System.EventHandler(this.textBoxRootNodeOrView_TextChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(4, 115);
			this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(97, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Root node or view:";
			// 
			// comboBoxServers
			// 
			this.comboBoxServers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxServers.FormattingEnabled = true;
			this.comboBoxServers.Location = new System.Drawing.Point(103, 14);
			this.comboBoxServers.Margin = new System.Windows.Forms.Padding(2);
			this.comboBoxServers.Name = "comboBoxServers";
			this.comboBoxServers.Size = new System.Drawing.Size(600, 21);
			this.comboBoxServers.TabIndex = 2;
			this.comboBoxServers.SelectedIndexChanged += new System.EventHandler(this.comboBoxServers_SelectedIndexChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.Location = new System.Drawing.Point(596, 154);
			this.buttonOK.Margin = new System.Windows.Forms.Padding(2);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 20);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonCancel.Location = new System.Drawing.Point(680, 154);
			this.ButtonCancel.Margin = new System.Windows.Forms.Padding(2);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(80, 20);
			this.ButtonCancel.TabIndex = 2;
			this.ButtonCancel.Text = "Cancel";
			this.ButtonCancel.UseVisualStyleBackColor = true;
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// FormConfig
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(774, 181);
			this.Controls.Add(this.ButtonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormConfig";
			this.Text = "OPC DA Tag Integration";
			this.Load += new System.EventHandler(this.FormConfig_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupSizeField)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.publishRateField)).EndInit();
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox comboBoxServers;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.TextBox textBoxRootNodeOrView;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonRootNodeOrView;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button AddServer;
		private System.Windows.Forms.NumericUpDown groupSizeField;
		private System.Windows.Forms.NumericUpDown publishRateField;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkUseArrayIndexInBrowsePath;
	}
}
