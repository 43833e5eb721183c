using System;
using System.IO;
using System.Net;
using System.Text;
using Talrafen.Contracts;

namespace Talrafen.Util
{
	/// <summary>
	/// The HTTP client over HttpWebRequest and its default proxy. One cookie container serves the
	/// object's whole life; redirects are left to the caller.
	/// </summary>
	public class TalrafenHttpRequest : IHttpRequest
	{
		private readonly WebHeaderCollection headers = new WebHeaderCollection();

		public Encoding Encoding { get; set; } = Encoding.UTF8;
		public CookieContainer CookieContainer { get; } = new CookieContainer();
		public string Referer { get; set; }
		public HttpStatusCode StatusCode { get; private set; }
		public WebHeaderCollection ResultHeaders { get; private set; } = new WebHeaderCollection();
		public string ResultText { get; private set; }
		public string ErrorMessage { get; private set; }

		public void AddHeader(string name, string value)
		{
			headers[name] = value;
		}

		public void GET(string url)
		{
			send("GET", url, null);
		}

		public void POST(string url, string data)
		{
			send("POST", url, data);
		}

		private void send(string method, string url, string data)
		{
			StatusCode = 0;
			ResultHeaders = new WebHeaderCollection();
			ResultText = "";
			ErrorMessage = null;
			try
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				req.Method = method;
				req.CookieContainer = CookieContainer;
				req.AllowAutoRedirect = false;
				req.Referer = Referer;
				req.Headers.Add(headers);
				if (data != null)
				{
					// The seller center takes JSON bodies for its api and forms elsewhere.
					req.ContentType = (data.StartsWith("{") ? "application/json" : "application/x-www-form-urlencoded") + "; charset=" + Encoding.WebName;
					byte[] body = Encoding.GetBytes(data);
					using (Stream stream = req.GetRequestStream())
						stream.Write(body, 0, body.Length);
				}
				using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
					readResponse(res);
			}
			catch (Exception ex)
			{
				// An error status still leaves its status, headers and body.
				if ((ex as WebException)?.Response is HttpWebResponse res)
					using (res)
						readResponse(res);
				ErrorMessage = ex.Message;
			}
		}

		private void readResponse(HttpWebResponse res)
		{
			StatusCode = res.StatusCode;
			ResultHeaders = res.Headers;
			using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding))
				ResultText = reader.ReadToEnd();
		}
	}
}
