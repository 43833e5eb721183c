using System;
using System.Configuration;
using System.IO;

namespace Talrafen.Util
{
	/// <summary>
	/// The program's settings, read from the appSettings of its config file.
	/// </summary>
	public class 프로그램환경설정
	{
		/// <summary>
		/// The folder under this key, else 발주서 under My Documents; created when missing.
		/// </summary>
		public string 발주서자동저장폴더
		{
			get
			{
				string folder = ConfigurationManager.AppSettings["발주서자동저장폴더"];
				if (string.IsNullOrWhiteSpace(folder))
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "발주서");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}
	}
}
