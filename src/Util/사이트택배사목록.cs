/*
 * Fixed table of the carriers a site accepts, keyed by site number and the code its seller center
 * expects.
 */
using System.Collections.Generic;
using Talrafen.Contracts.Entities;

namespace Talrafen.Util
{
	/// <summary>
	/// The carriers of each site, with the codes its seller center takes.
	/// </summary>
	public class 사이트택배사목록 : List<사이트택배사>
	{
		/// <summary>
		/// Must match the 일련번호 that callers give the 스토어팜 site, since lookups filter on it.
		/// </summary>
		private const int 스토어팜 = 8;

		public 사이트택배사목록()
		{
			추가(스토어팜, 1, "CJ대한통운", "CJGLS");
			추가(스토어팜, 2, "롯데택배", "HYUNDAI");
			추가(스토어팜, 3, "한진택배", "HANJIN");
			추가(스토어팜, 4, "우체국택배", "EPOST");
			추가(스토어팜, 5, "로젠택배", "KGB");
			추가(스토어팜, 6, "경동택배", "KDEXP");
			추가(스토어팜, 7, "대신택배", "DAESIN");
			추가(스토어팜, 8, "일양로지스", "ILYANG");
			추가(스토어팜, 9, "GS편의점택배", "CVSNET");
			추가(스토어팜, 17, "방문수령", "VISIT_RECEIPT");
			// The tests show an invoice already used under the same carrier going out again under
			// this carrier.
			추가(스토어팜, 18, "기타", "CH1");
		}

		private void 추가(int 사이트일련번호, int 택배사일련번호, string 이름, string 코드)
		{
			Add(new 사이트택배사 { 사이트일련번호 = 사이트일련번호, 택배사일련번호 = 택배사일련번호, 이름 = 이름, 코드 = 코드 });
		}
	}
}
