/*
 * Fetches an XML ad catalogue over HTTP, caches the deserialized Ads, and picks one enabled ad for
 * an app id, the current Platform and a requested AdType. After the first successful load, GetAd
 * returns a completed task built from the cache. Before that, it sends a GET to Url and resolves
 * the ad in a continuation. FindAd chooses among the matching ads through the replaceable Random
 * delegate.
 */
using Android.Content;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace Jalreza.XNA
{
	public class AdClient
	{
		private const string UrlFormat = "http://ads.adserver.example/default/{0}.xml";
		private Ads _ads;

		public Platform Platform { get; set; }

		readonly XmlSerializer _serializer = new XmlSerializer(typeof(Ads));

		private Random _random = new Random();

		public AdClient(Context context)
		{
			// Random(n) must return an index in [0, n). The default wraps Random.Next, and the
			// property can be replaced, for example to make selection repeatable.
			Random = i => _random.Next(i);

			Url = string.Format(UrlFormat, context.ApplicationContext.PackageName);
		}

		public string Url { get; set; }

		public Func<int, int> Random { get; set; }

		public Task<Ad> GetAd(string appID, AdType type, bool onlyHouseAds = false)
		{
			if (_ads != null)
			{
				return Task.FromResult(FindAd(appID, type, onlyHouseAds));
			}

			var request = HttpWebRequest.Create(Url) as HttpWebRequest;
			request.Method = "GET";
			request.Timeout = 15000;

			return Task.Factory
				.FromAsync(
					request.BeginGetResponse(null, null),
					request.EndGetResponse)
				.ContinueWith(t =>
				{
					// t.Result rethrows a failed request, so network errors fault the returned
					// task; a null deserialization result faults it through the throw below.
					using (var httpResponse = t.Result as HttpWebResponse)
						using (var stream = httpResponse.GetResponseStream())
						{
							using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
							{
								_ads = _serializer.Deserialize(reader) as Ads;
							}

							if (_ads != null)
							{
								return FindAd(appID, type, onlyHouseAds);
							};

							throw new Exception("Is null!");
						}
				});
		}

		private Ad FindAd(string appID, AdType type, bool onlyHouseAds)
		{
			var app = _ads.Apps.FirstOrDefault(a => a.ID == appID && a.Platform == this.Platform);
			if (app == null)
				return null;

			// HasFlag keeps an ad whose Type flags are all contained in the requested type, so a
			// combined request matches ads of each included type. With onlyHouseAds set, ads
			// marked as ad networks are dropped.
			var ads = app.Ads.Where(a => a.Enabled && type.HasFlag(a.Type) && (!onlyHouseAds || !a.IsAdNetwork)).ToArray();
			// With three matches, Random(3) picks index 0, 1 or 2; a single match is returned
			// directly and no match gives null.
			if (ads.Length > 1)
				return ads[Random(ads.Length)];
			if (ads.Length > 0)
				return ads.First();

			return null;
		}
	}
}
