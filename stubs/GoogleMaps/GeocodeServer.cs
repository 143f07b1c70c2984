// Stand-in for the Google Maps reverse-geocoding web service (not served here): a loopback HTTP server answering
// /maps/api/geocode/json?latlng=<lat>,<lng> with the country whose latitude and longitude box holds the point,
// from a small table of the game's countries; a point outside every box gets ZERO_RESULTS.
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GoogleMaps
{
	public sealed class GeocodeServer : IDisposable
	{
		// Name, code, south, north, west, east.
		static readonly (string name, string code, double south, double north, double west, double east)[] countries =
		{
			("Canada", "CA", 41.7, 83.1, -141.0, -52.6),
			("Norway", "NO", 57.9, 71.2, 4.6, 31.1),
			("Japan", "JP", 24.0, 45.6, 122.9, 146.0),
		};

		readonly HttpListener listener = new HttpListener();
		readonly Task loop;

		public string BaseUrl { get; private set; }

		public GeocodeServer(int port)
		{
			BaseUrl = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			loop = Task.Run(Listen);
		}

		public void Dispose()
		{
			listener.Close();
			loop.Wait();
		}

		async Task Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				byte[] body = Encoding.UTF8.GetBytes(Answer(context.Request.Url.AbsolutePath, context.Request.QueryString["latlng"]));
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		static string Answer(string path, string latlng)
		{
			string[] parts = (latlng ?? string.Empty).Split(',');
			double lat, lng;
			if (path != "/maps/api/geocode/json" || parts.Length != 2
				|| !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
				|| !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
			{
				return JsonSerializer.Serialize(new { status = "INVALID_REQUEST", results = new object[0] });
			}
			foreach (var c in countries)
			{
				if (lat >= c.south && lat <= c.north && lng >= c.west && lng <= c.east)
				{
					var country = new { long_name = c.name, short_name = c.code, types = new[] { "country", "political" } };
					return JsonSerializer.Serialize(new { status = "OK", results = new[] { new { address_components = new[] { country } } } });
				}
			}
			return JsonSerializer.Serialize(new { status = "ZERO_RESULTS", results = new object[0] });
		}
	}
}
