// Stand-in for UnityHTTP's HTTP.Request: sends one request through System.Net.Http in the background and sets isDone when it is answered.
using System;
using System.Collections;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

		string method;
		string uri;
		byte[] body;
		volatile bool done;

		public Response response;
		public Exception exception;

		public bool isDone { get { return done; } }

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = uri;
		}

		public Request(string method, string uri, Hashtable data) : this(method, uri)
		{
			body = Encoding.UTF8.GetBytes(JSON.JsonEncode(data));
		}

		public void Send()
		{
			done = false;
			response = null;
			exception = null;
			Task.Run(Run);
		}

		async Task Run()
		{
			try
			{
				using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri))
				{
					if (body != null)
					{
						message.Content = new ByteArrayContent(body);
						message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
					}
					using (HttpResponseMessage answer = await client.SendAsync(message))
					{
						response = new Response((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync());
					}
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
			done = true;
		}
	}
}
