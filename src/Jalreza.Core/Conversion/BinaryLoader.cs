using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalreza.Core.Conversion
{
	//reads the .bin files of elements and sprite sheets (JSON) from the platform's storage
	public abstract class BinaryLoader
	{
		/// <summary>
		/// fields are included because the data types use public fields; out-of-order metadata lets
		/// the BaseObject type discriminator appear anywhere in an object; enums are read as names
		/// </summary>
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			AllowOutOfOrderMetadataProperties = true,
			Converters = { new JsonStringEnumConverter() }
		};

		protected object _game;

		//folder of the .bin files
		public string Directory { get; set; }

		public BinaryLoader(object game)
		{
			_game = game;
			Directory = "Data";
		}

		protected abstract Stream GetStream(string file);

		//null when there is no such file
		public Element LoadElement(string file)
		{
			try
			{
				// only a missing file gives null; malformed JSON still throws
				var element = Load<Element>(file);
				element.File = file;
				return element;
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		public SpriteSheet LoadSpriteSheet(string file)
		{
			return Load<SpriteSheet>(file);
		}

		private T Load<T>(string file)
		{
			// the stream is disposed when deserializing ends, even when it throws
			using (var stream = GetStream(file))
			{
				return JsonSerializer.Deserialize<T>(stream, Options);
			}
		}
	}
}
