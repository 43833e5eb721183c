using System.Collections.Specialized;
using System.IO;
using Talrafen.Util.SMIE;

namespace Talrafen.Util
{
	public static class Extensions
	{
		/// <summary>
		/// Drops the characters that a file name can't hold.
		/// </summary>
		public static string MakeValidFileName(this string fileName)
		{
			return string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));
		}

		public static string ToUrlEncodedString(this NameValueCollection collection)
		{
			return ShopN주문조회Url빌더.collectionToPostString(collection);
		}
	}
}
