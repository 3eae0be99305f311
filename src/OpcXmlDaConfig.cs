/*
 * Exposes one source's settings, stored through SourceConfig in OpcXmlDa.ini under the config
 * path, as typed properties. Each getter reads its key with a fallback for when the key is absent.
 * Each setter writes the key at once, so FormConfig's OK button and TagsSource both go through
 * these properties.
 */
using TagSourceLibrary.Config;
using StudioOpcManaged;

namespace OpcXmlDaTagProvider
{
	internal class OpcXmlDaConfig : SourceConfig
	{
		private string _sourceName;

		public OpcXmlDaConfig(string configPath, string sourceName)
			: base(configPath, "OpcXmlDa.ini", sourceName)
		{
			this.DriverName = "OpcXmlDa";
			this._sourceName = sourceName;
			this.CommMethod = CommunicationMethod.OPCDataAccess;
		}

		public string SourceName
		{
			get { return this._sourceName; }
		}

		public string Server
		{
			get { return ReadSetting<string>("OPCServer", ""); }
			set { WriteSetting<string>("OPCServer", value); }
		}

		public string RootNode
		{
			get { return ReadSetting<string>("RootNode", ""); }
			set { WriteSetting<string>("RootNode", value); }
		}

		public int PublishRate
		{
			// The fallback of 1000 matches FormConfig's starting value for the publish rate.
			get { return ReadSetting<int>("OPCUAPublishRate", 1000); }
			set { WriteSetting<int>("OPCUAPublishRate", value); }
		}

		public int GroupSize
		{
			get { return ReadSetting<int>("OPCUAGroupSize", 0); }
			set { WriteSetting<int>("OPCUAGroupSize", value); }
		}

		public bool UseArrayIndexInBrowsePath
		{
			get { return ReadSetting<bool>("OPCDAUseArrayIndexInBrowsePath", false); }
			set { WriteSetting<bool>("OPCDAUseArrayIndexInBrowsePath", value); }
		}
	}
}
