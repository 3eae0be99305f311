// Stands in for the host program's tag-provider library, which can't be had here: the settings
// of one source, kept in an INI file through the NuGet package ini-parser-netstandard.
using System;
using System.Globalization;
using System.IO;
using IniParser;
using IniParser.Model;

namespace TagSourceLibrary.Config
{
	/// <summary>
	/// How a source reaches its server.
	/// </summary>
	public enum CommunicationMethod
	{
		OPCDataAccess
	}

	/// <summary>
	/// A source's settings, as a provider hands them to the host.
	/// </summary>
	public interface ISourceConfig
	{
	}

	/// <summary>
	/// The settings of one source: the section named after it in the INI file fileName inside the
	/// folder configPath. Every call reads or writes the file.
	/// </summary>
	public class SourceConfig : ISourceConfig
	{
		private string _fileName;
		private string _sourceName;

		public SourceConfig(string configPath, string fileName, string sourceName)
		{
			this.ConfigPath = configPath;
			this._fileName = Path.Combine(configPath, fileName);
			this._sourceName = sourceName;
		}

		public string ConfigPath { get; private set; }

		public string DriverName { get; set; }

		public CommunicationMethod CommMethod { get; set; }

		/// <summary>
		/// True when the file holds a section of that name.
		/// </summary>
		public bool FindSource(string name)
		{
			return this.ReadFile().Sections.ContainsSection(name);
		}

		/// <summary>
		/// The stored value, or defaultValue where the file, the section or the key is absent.
		/// </summary>
		public T ReadSetting<T>(string key, T defaultValue)
		{
			string value = this.ReadFile()[this._sourceName][key];

			return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Stores the value, creating the file and the section where needed.
		/// </summary>
		public void WriteSetting<T>(string key, T value)
		{
			IniData data = this.ReadFile();
			data[this._sourceName][key] = Convert.ToString(value, CultureInfo.InvariantCulture);
			new FileIniDataParser().WriteFile(this._fileName, data);
		}

		private IniData ReadFile()
		{
			return File.Exists(this._fileName) ? new FileIniDataParser().ReadFile(this._fileName) : new IniData();
		}
	}
}
