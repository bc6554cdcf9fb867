/*
 * Stores a per-device configuration, made of a document counter and a storage-days limit, as an
 * indented UTF-8 XML file named after the device id with a ".config" suffix in the integration's
 * configs directory. Constructing BoiteNoireConfig loads that file if it exists, or writes the
 * defaults at once if it does not. If the file cannot be deserialized, it is replaced with
 * defaults. Setting DocumentNumber rewrites the whole file immediately. Other load or save
 * failures are logged and rethrown.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Brarovo.Front.Api.BoiteNoire
{
	[Serializable]
	[XmlRoot("BoiteNoireConfig")]
	public class BoiteNoireConfigInstance
	{
		private readonly int defaultStorageDaysLimit = 30;
		private int storageDaysLimit;

		public BoiteNoireConfigInstance()
		{
			DocumentNumber = 1;
			StorageDaysLimit = defaultStorageDaysLimit;
		}

		[XmlElement]
		public int DocumentNumber { get; set; }

		[XmlElement]
		public int StorageDaysLimit
		{
			get { return this.storageDaysLimit;  }
			// Non-positive values fall back to 30, so 0 or -5 become 30. XmlSerializer assigns
			// through this setter, so a stored 0 is corrected on load too.
			set { this.storageDaysLimit = value > 0 ? value : this.defaultStorageDaysLimit; }
		}
	}

	/// <summary>
	/// Provides access to the device configuration stored in an XML file.
	/// </summary>
	sealed class BoiteNoireConfig
	{
		readonly BoiteNoireConfigInstance instance;
		readonly string fullPath;

		public static string GetConfigurationFilePath(string filename)
		{
			return Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), filename);
		}

		public BoiteNoireConfig(string deviceId)
		{
			// Each device gets its own file, so two ids never share a counter.
			fullPath = GetConfigurationFilePath(deviceId + ".config");
			if (File.Exists(fullPath))
			{
				instance = Load(fullPath);
			}
			else
			{
				instance = new BoiteNoireConfigInstance();
				// Writing the defaults right away means the next construction for this device
				// takes the Load path.
				Save(fullPath, instance);
			}
		}

		#region Properties

		public int DocumentNumber
		{
			get { return instance.DocumentNumber; }
			set
			{
				instance.DocumentNumber = value;
				Save(fullPath, instance);
			}
		}

		public int StorageDaysLimit
		{
			get
			{
				return instance.StorageDaysLimit;
			}
		}

		#endregion

		#region Serialization
		/// <summary>
		/// Deserializes the configuration.
		/// </summary>
		BoiteNoireConfigInstance Load(string path)
		{
			try
			{
				using (var fs = new FileStream(path, FileMode.Open))
				using (var reader = new StreamReader(fs, Encoding.Default, true))
				{
					var serializer = new XmlSerializer(typeof(BoiteNoireConfigInstance));
					return (BoiteNoireConfigInstance)serializer.Deserialize(reader);
				}
			}
			catch (InvalidOperationException exception)
			{
				PluginContext.Log.Warn("Error opening BoiteNoireConfigInstance file, recreating config. Exception: " + exception);
				var newInstance = new BoiteNoireConfigInstance();
				Save(fullPath, newInstance);
				return newInstance;
			}
			catch (Exception exception)
			{
				PluginContext.Log.Error("Error opening BoiteNoireConfigInstance file", exception);
				throw;
			}
		}

		/// <summary>
		/// Serializes the configuration.
		/// </summary>
		void Save(string path, BoiteNoireConfigInstance config)
		{
			try
			{
				// File.Create truncates an existing file, so each save replaces the previous
				// content entirely.
				using (var fs = File.Create(path))
				using (var sw = new StreamWriter(fs, Encoding.UTF8))
				using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
				{
					var serializer = new XmlSerializer(typeof(BoiteNoireConfigInstance));
					serializer.Serialize(writer, config);
				}
			}
			catch (Exception exception)
			{
				PluginContext.Log.Error("Error saving BoiteNoireConfigInstance file", exception);
				throw;
			}
		}
		#endregion
	}
}
