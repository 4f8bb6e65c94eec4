/*
 * Defines the XmlSerializer model for the ad catalogue: an ads root holding app elements, each app
 * holding ad elements, and each ad holding image elements. Enum values are stored as integer
 * attributes and exposed through XmlIgnore properties that cast in both directions. Ad also
 * resolves which image and which URL a caller should use.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Jalreza.XNA
{
	[Serializable]
	[XmlRoot(ElementName = "ads")]
	public class Ads
	{
		/// <summary>
		/// XmlElement on an array maps repeated app children directly under the root, with no
		/// wrapper element.
		/// </summary>
		[XmlElement(ElementName = "app")]
		public App[] Apps { get; set; }
	}

	[Serializable]
	[XmlRoot(ElementName = "app")]
	public class App
	{
		[XmlAttribute(AttributeName = "id")]
		public string ID { get; set; }

		[XmlElement(ElementName = "ad")]
		public Ad[] Ads { get; set; }

		[XmlAttribute(AttributeName = "platform")]
		public int PlatformInternal { get; set; }

		/// <summary>
		/// The cast is unchecked, so an integer with no named Platform member is kept as it is
		/// rather than rejected.
		/// </summary>
		[XmlIgnore]
		public Platform Platform
		{
			get { return (Platform)PlatformInternal; }
			set { PlatformInternal = (int)value; }
		}
	}

	[Serializable]
	[XmlRoot(ElementName = "ad")]
	public class Ad
	{
		[XmlAttribute(AttributeName = "type")]
		public int TypeInternal { get; set; }

		[XmlIgnore]
		public AdType Type
		{
			get { return (AdType)TypeInternal; }
			set { TypeInternal = (int)value; }
		}

		[XmlAttribute(AttributeName = "name")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "url")]
		public string Url { get; set; }

		[XmlAttribute(AttributeName = "tablet_url")]
		public string TabletUrl { get; set; }

		[XmlAttribute(AttributeName = "local")]
		public bool IsLocal { get; set; }

		[XmlAttribute(AttributeName = "adnetwork")]
		public bool IsAdNetwork { get; set; }

		/// <summary>
		/// A missing attribute leaves this false, so an ad must state enabled explicitly for FindAd
		/// to select it.
		/// </summary>
		[XmlAttribute(AttributeName = "enabled")]
		public bool Enabled { get; set; }

		[XmlAttribute(AttributeName = "title")]
		public string Title { get; set; }

		[XmlAttribute(AttributeName = "text")]
		public string Text { get; set; }

		[XmlAttribute(AttributeName = "button0")]
		public string Button0 { get; set; }

		[XmlAttribute(AttributeName = "button1")]
		public string Button1 { get; set; }

		[XmlAttribute(AttributeName = "button_index")]
		public int ButtonIndex { get; set; }

		[XmlElement(ElementName = "image")]
		public AdImage[] Images { get; set; }

		/// <summary>
		/// Falls back to the first image when no ID matches, and returns null when Images is null
		/// or empty.
		/// </summary>
		public AdImage GetImageById(string id)
		{
			if (Images == null)
				return null;

			var image = Images.FirstOrDefault(i => i.ID == id);
			if (image == null)
				image = Images.FirstOrDefault();

			return image;
		} 

		/// <summary>
		/// Tablets get TabletUrl unless it is null or empty; in that case Url is used, as on
		/// phones.
		/// </summary>
		public string GetUrl(bool isTablet)
		{
			if (!isTablet)
				return Url;

			if (!string.IsNullOrEmpty(TabletUrl))
				return TabletUrl;

			return Url;
		}
	}

	[Serializable]
	[XmlRoot(ElementName = "image")]
	public class AdImage
	{
		[XmlAttribute(AttributeName = "id")]
		public string ID { get; set; }

		[XmlAttribute(AttributeName = "path")]
		public string Path { get; set; }
	}
}
