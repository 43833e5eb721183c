using System.Net;
using System.Text;

namespace Talrafen.Contracts
{
	/// <summary>
	/// One web session: its cookies, Referer and added headers go with every request, and each
	/// request leaves its reply in the result members.
	/// </summary>
	public interface IHttpRequest
	{
		Encoding Encoding { get; set; }
		CookieContainer CookieContainer { get; }
		string Referer { get; set; }
		void AddHeader(string name, string value);
		void GET(string url);
		void POST(string url, string data);
		HttpStatusCode StatusCode { get; }
		WebHeaderCollection ResultHeaders { get; }
		string ResultText { get; }
		string ErrorMessage { get; }
	}
}
