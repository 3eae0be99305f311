// Stands in for the host program's tag-provider library, which can't be had here: the tag and the
// base class through which the host reads a provider's tags.
using TagSourceLibrary.Config;
using TagSourceLibrary.Data;

namespace TagSourceLibrary.Data
{
	public enum TagType
	{
		Bool,
		Integer,
		Real,
		String
	}

	/// <summary>
	/// One tag that a provider reads from its source.
	/// </summary>
	public class Tag
	{
		public string BrowseName { get; set; }

		public string SourceName { get; set; }

		public string TargetName { get; set; }

		public string CommUrl { get; set; }

		public int Size { get; set; }

		public TagType Type { get; set; }
	}
}

namespace TagSourceLibrary
{
	/// <summary>
	/// A provider's source of tags. The host sets ConfigPath and SourceName, reads Config, then Tags.
	/// </summary>
	public abstract class TagsSourceBase
	{
		public string ConfigPath { get; set; }

		public string SourceName { get; set; }

		public abstract ISourceConfig Config { get; }

		public Tag[] Tags
		{
			get { return this.GetTags(); }
		}

		protected abstract Tag[] GetTags();
	}
}
