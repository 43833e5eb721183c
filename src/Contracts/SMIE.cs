/*
 * Contract between the ordering program and one store site, plus the order search filter, the
 * summary flags and the browser steps that replay a login. init must be called first; login,
 * searches and order changes then share the interactor's session, and failures show in 마지막에러 or as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using Talrafen.Contracts.Entities;

namespace Talrafen.Contracts.SMIE
{
	/// <summary>
	/// The interactor through which the ordering program works with one store site.
	/// </summary>
	public interface ISMIE
	{
		void init(판매처 mall);
		판매처 판매처 { get; }
		string 마지막에러 { get; }
		IHttpRequest HttpRequest { get; }
		발주서상품[] Deserialize발주서상품(주문 주문);
		주문 Serialize발주서상품(IEnumerable<발주서상품> 발주서상품들);
		bool Is로그인 { get; }
		BrowserAutomationAction[] get자동로그인URL(요약정보항목 관련메뉴);
		bool 로그인();
		void 로그아웃();
		void 송장번호전송(IEnumerable<주문원본> 주문원본들, 사이트택배사 exp, string invoiceNo);
		void 발주확인(IEnumerable<주문원본> ordsrcs);
		Dictionary<요약정보항목, int> 요약조회(요약정보항목 항목조합);
		/// <summary>
		/// The sheet's header sits at row index 발주서제목행 - 1 and data rows start at index 발주서제목행.
		/// </summary>
		int 발주서제목행 { get; }
		string[] 발주서다운로드();
		주문원본[] 주문조회(주문검색조건 cond);
		bool 취소처리지원여부 { get; }
		void 취소승인(주문원본 ordsrc);
	}

	public class 주문검색조건
	{
		// Each status that the order filter and the request builder name differently is one value
		// under both names.
		public enum 주문상태 { 전체, 입금대기, 신규주문, 신규발송대기 = 신규주문, 주문확인, 발주건 = 주문확인, 발송지연, 배송중, 배송완료, 취소요청, 신규취소 = 취소요청, 취소중, 취소완료 }
		public enum 검색일기준 { 결제일, 발주일, 취소요청일, 발송일, 배송완료일 }

		public 주문상태 검색할주문상태 { get; set; }
		public 검색일기준 검색일자기준 { get; set; }
		/// <summary>
		/// With no start day the search reaches back from the end day: one month for ordered orders
		/// and three for cancel requests, as the URL tests expect.
		/// </summary>
		public DateTime? 시작일 { get; set; }
		public DateTime? 끝일 { get; set; }
		public string 주문순번 { get; set; }
		public string 주문번호 { get; set; }
	}

	/// <summary>
	/// Flags combine with OR; all nine together make 511.
	/// </summary>
	[Flags]
	public enum 요약정보항목
	{
		신규발주건 = 1,
		발송대기건 = 2,
		신규취소 = 4,
		신규반품 = 8,
		신규교환 = 16,
		상품문의_최신 = 32,
		고객1대1문의_최신 = 64,
		상품문의_30일 = 128,
		고객1대1문의_30일 = 256
	}

	#region 브라우저 자동화 단계
	public class BrowserAutomationAction
	{
		/// <summary>
		/// The naver-account login ends with a step that has this set.
		/// </summary>
		public bool SkipWaiting { get; set; }
	}
	public class BrowserNavigation : BrowserAutomationAction
	{
		public string Url { get; set; }
	}
	public class BrowserWaitForScriptIsTrue : BrowserAutomationAction
	{
		public string ScriptToWait { get; set; }
	}
	public class BrowserScriptInjection : BrowserAutomationAction
	{
		public string ScriptToInject { get; set; }
	}
	#endregion
}
