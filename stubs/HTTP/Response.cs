// Stand-in for UnityHTTP's HTTP.Response: the status and body of an answered request, with the body read as text or JSON.
using System.Collections;
using System.Text;

namespace HTTP
{
	public class Response
	{
		public int status;
		byte[] bytes;

		public Response(int status, byte[] bytes)
		{
			this.status = status;
			this.bytes = bytes;
		}

		public string Text { get { return Encoding.UTF8.GetString(bytes); } }

		public Hashtable Object { get { return (Hashtable)JSON.JsonDecode(Text); } }

		public ArrayList Array { get { return (ArrayList)JSON.JsonDecode(Text); } }
	}
}
