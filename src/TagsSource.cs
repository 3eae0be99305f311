/*
 * Builds the tag list for one OPC XML-DA source by browsing its server from the stored root node.
 * ReadTags does nothing until the Config getter has created _config. Browsed items whose addresses
 * differ only by a trailing [n] index are folded into one array tag, whose size is the number of
 * elements. Each item's .NET type is mapped to a TagType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TagSourceLibrary;
using TagSourceLibrary.Config;
using TagSourceLibrary.Data;
using System.IO;
using StudioOpcManaged;

namespace OpcXmlDaTagProvider
{ 
	internal class TagsSource : TagsSourceBase
	{
		/// <summary>
		/// Holds the address of the item being grouped. FindAll's predicate takes only the
		/// candidate item, so FindArrays reads the current one from here.
		/// </summary>
		private string _currentItem = String.Empty;
		private OpcXmlDaConfig _config;
		private List<Tag> _tags;

		public override ISourceConfig Config
		{
			get
			{
				// Returns null when FindSource fails for this source, but _config stays created,
				// so ReadTags still uses it.
				lock (this)
				{
					if (this._config == null)
					{
						this._config = new OpcXmlDaConfig(this.ConfigPath, this.SourceName);
					}

					if (this._config.FindSource(this.SourceName))
					{
						return this._config;
					}
					else
					{
						return null;
					}
					
				}
			}
		}

		protected override Tag[] GetTags()
		{
			try
			{
				ReadTags();

				return this._tags.ToArray();
			}
			catch (Exception e)
			{
				throw new Exception("Exception in TagsSource::GetTags", e);
			}

		}

		private void ReadTags()
		{
			try
			{
				// A new list is made on each call, so repeated GetTags calls never accumulate
				// tags. It stays empty when _config is null or SetConfig fails.
				this._tags = new List<Tag>();

				if (this._config != null)
				{
					IStudioOpcClientConnection studioOpcXmlDaClientConnection = new StudioOpcXmlDaFactory().Create(this._config.ConfigPath, this._config.Server);

					if (!studioOpcXmlDaClientConnection.SetConfig(this._config.ConfigPath, this._config.Server, null))
					{
						return;
					}

					List<Tuple<String, String, Type, int>> items = new List<Tuple<String, String, Type, int>>();

					studioOpcXmlDaClientConnection.BrowseItems(this._config.RootNode, this._config.RootNode, ref items);


					List<Tuple<String, String, Type, int>> foldedArrayItems =  new List<Tuple<string, string, Type, int>>();

					foreach (var item in items)
					{
						// Skips elements already folded into an earlier array tag, and non-array
						// items never enter foldedArrayItems. For example, A[0], A[1] and A[2]
						// yield one tag A with Size 3, while B gets its own tag.
						if (!foldedArrayItems.Any(x => x.Item1 == item.Item1))
						{
							this._currentItem = item.Item1;
							List<Tuple<String, String, Type, int>> arrayItems = items.FindAll(FindArrays);

							foldedArrayItems.AddRange(arrayItems);

							bool tagIsArray = arrayItems.Count > 0;

							var tag = new Tag();

							var regex = new Regex("[^\\w*|\\d*|\\.|\\[|\\]]");
							var browseName = regex.Replace(item.Item2, "");
							var commUrlAdr = item.Item1;

							if (tagIsArray)
							{
								browseName = new Regex("\\[\\d+\\]$").Replace(browseName, "");
								commUrlAdr = new Regex("\\[\\d+\\]$").Replace(commUrlAdr, "");
								// Size is the element count, not the highest index plus one.
								tag.Size = arrayItems.Count;
							}
							else
							{
								tag.Size = item.Item4;
							}




							tag.BrowseName = browseName;
							tag.SourceName = browseName;

							switch (item.Item3.FullName)
							{
								case "System.Single":
								case "System.Double":
								case "System.Decimal":
									tag.Type = TagType.Real;
									
									break;
								case "System.SByte":
								case "System.Byte":
								case "System.Int16":
								case "System.UInt16":
								case "System.Int32":
								case "System.UInt32":
									tag.Type = TagType.Integer;
									
									break;
								case "System.Boolean":
									tag.Type = TagType.Bool;
									
									break;
								// Every other type, including 64-bit integers, becomes String.
								default:
									tag.Type = TagType.String;
									
									break;
							}

							tag.TargetName = browseName;
							tag.CommUrl = "OPCXMLDA://" + this._config.SourceName + "/" + commUrlAdr;

							this._tags.Add(tag);
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception("Exception in TagsSource::ReadTags", e);
			}
		}

		private bool FindArrays(Tuple<String, String, Type, int> obj)
		{
			// Returns true only when the current item ends in [n] and matches obj once that suffix
			// is removed from both. The current item therefore matches itself and is counted in
			// its own group.
			var regex = new Regex("\\[\\d+\\]$");

			// Is the current string an array?
			if (!regex.IsMatch(this._currentItem))
			{
				return false;
			}

			// Remove the index
			var currentArray = regex.Replace(this._currentItem, "");

			// Remove index from obj
			var objArray = regex.Replace(obj.Item1, "");

			// Is the object from the same array?
			if (currentArray == objArray)
			{
				return true;
			}

			return false;
		}
	}
}
