/*
 * Drives a seller center web site over HTTP in the way its own pages do. It logs in, reads orders
 * as JSON and turns them into 주문원본 objects or an Excel sheet, and sends invoice numbers, order
 * confirmations and cancel approvals. It also reads dashboard counts. init must run first: it sets
 * _mall and creates httpRequest, whose cookies carry the session that 로그인 fills and every later
 * call uses. Orders flow from GetOrders, which pages through results, into JsonArrayToOrdSrcList
 * or JsonArrayToDataTable, which convert them row by row. Deserialize발주서상품 and Serialize발주서상품 turn
 * an order's option text into an option-list JSON and back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using HtmlAgilityPack;
using MsieJavaScriptEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talrafen.Contracts.Entities;
using Talrafen.Contracts.Entities.Enums;
using Talrafen.Contracts.Excel;
using Talrafen.Contracts.SMIE;
using Talrafen.Util;
using Talrafen.Contracts;

namespace Talrafen.Util.SMIE
{
	/// <summary>
	/// Each instance keeps its own 판매처, courier list and httpRequest. Only the static per-ID lock
	/// table in the login region is shared between instances.
	/// </summary>
	public class StoreFarm : ISMIE
	{
		#region [제휴고유정보]
		/// <summary>
		/// Set only by 로그인 when it fails, cleared by 로그아웃, and exposed through 마지막에러.
		/// </summary>
		private string lastErr;
		/// <summary>
		/// Created by InitTalrafenHttpRequest. Its cookie container holds the login session, so
		/// every request method here depends on init having run and on the cookies a previous 로그인
		/// left in it.
		/// </summary>
		private TalrafenHttpRequest httpRequest;
		#endregion

		#region 판매처 정보
		private 판매처 _mall;
		/// <summary>
		/// Created in init and queried by both JSON parsers to turn a courier code into a name for
		/// the current site. FirstOrDefault gives null when no entry matches.
		/// </summary>
		private 사이트택배사목록 사이트택배사목록;
		#endregion

		#region [URL들]
		/// <summary>
		/// Also serves as the cookie scope Is로그인 checks and as the referer of the id/password login
		/// post.
		/// </summary>
		private const string cstrUrlBase = "https://sell.smartstore.naver.com";
		private const string cstrUrlLoginAction1 = "https://sell.smartstore.naver.com/api/login";
		private const string cstrUrlLoginAction2 = "https://sell.smartstore.naver.com/#";

		private const string cstrUrlLoginNaverId = @"https://nid.naver.com/nidlogin.login";
		private const string cstrUrlLoginNaverIdCallbackUrl = @"https://sell.smartstore.naver.com/#/naverLoginCallback?url=https%3A%2F%2Fsell.smartstore.naver.com%2F%23%2Fhome%2Fdashboard";
		private const string cstrUrlLoginNaverIdGetKey = @"https://nid.naver.com/login/ext/keys.nhn";

		/// <summary>
		/// Requested last in the account-type login branch, because the X-NCP-LOGIN-INFO header
		/// that 로그인 parses next is read from the latest response.
		/// </summary>
		private const string cstrUrlLoginNaverIdInit = @"https://sell.smartstore.naver.com/api/login/init?needLoginInfoForAngular=true&stateName=login-naverLoginCallback";

		/// <summary>
		/// Used by 로그인 only when the logged-in channel name differs from 스토어명: the first lists the
		/// channels and the second switches to one of them.
		/// </summary>
		private const string cstrUrlGetChannels = @"https://sell.smartstore.naver.com/api/login/channels";
		private const string cstrUrlChangeChannel = @"https://sell.smartstore.naver.com/api/login/changeChannel";
		
		private const string cstrUrlDashboard = @"https://sell.smartstore.naver.com/#/home/dashboard";

		/// <summary>
		/// Script text fetched by common스크립트다운로드 on the first account-type login of this instance
		/// and reused after that; getPostDataFor네이버로그인 runs it to encrypt the credentials.
		/// </summary>
		private string common스크립트;

		#region 발주건
		/// <summary>
		/// Used as the referer for order list queries, dispatch posts and order confirmation.
		/// </summary>
		private static readonly string cstrUrlOrderMng = @"https://sell.smartstore.naver.com/o/n/sale/delivery";
		/// <summary>
		/// Courier dispatch goes to the first address and visit pickup to the second; 단일건송장번호전송
		/// chooses between them by the courier name.
		/// </summary>
		private const string cstrUrlOrderDeliver = @"https://sell.smartstore.naver.com/o/sale/delivery/dispatch";
		private const string cstrUrlOrderDeliver2 = @"https://sell.smartstore.naver.com/o/sale/delivery/dispatch2";
		private const string cstrUrlOrderConfirm = @"https://sell.smartstore.naver.com/o/sale/delivery/placeOrder";
		#endregion

		#region 상품관리용
		private const string cstrUrlProductList = @"http://sell.smartstore.naver.com/p/products";
		private const string cstrUrlProductListRequest = @"http://sell.smartstore.naver.com/p/products/search";
		private const string cstrUrlProdThumbnailListRequest = @"http://sell.smartstore.naver.com/n/searchproduct/COMMON/search/result";
		#endregion

		#region [홈/요약정보]
		private const string cstrUrl홈 = @"http://sell.smartstore.naver.com/";
		private const string cstrUrl발주발송관리카운트 = @"https://sell.smartstore.naver.com/o/n/sale/delivery/summaryCount?onlyValidation=true";
		/// <summary>
		/// 요약조회 reads both the new-order count and the awaiting-dispatch count from this one
		/// response.
		/// </summary>
		private const string cstrUrl구발주발송관리카운트 = @"https://sell.smartstore.naver.com/o/sale/delivery/summary/dispatch";
		private const string cstrUrl취소관리카운트 = @"https://sell.smartstore.naver.com/o/claim/cancel/summary";
		private const string cstrUrl교환관리카운트 = @"https://sell.smartstore.naver.com/o/claim/exchange/summary";
		private const string cstrUrl반품관리카운트 = @"https://sell.smartstore.naver.com/o/claim/return/summary";
		/// <summary>
		/// 요약조회 reads productInquiryCount and customerInquiryCount from the top level of this
		/// response.
		/// </summary>
		private const string cstrUrl고객응대현황 = @"https://sell.smartstore.naver.com/api/dashboards/inquiries?page=0&size=4";
		#endregion

		#region [취소관리]
		/// <summary>
		/// The list address serves as the referer for 취소승인. getUrlFor취소확인 appends the product order
		/// ID and "/refund" to the operation address.
		/// </summary>
		private const string cstrUrlCancelList = @"https://sell.smartstore.naver.com/o/claim/cancel";
		private const string cstrUrlCancelConfirmSave = @"https://sell.smartstore.naver.com/o/claim/cancel/operation";
		#endregion
		#endregion
		#region [초기화]
		/// <summary>
		/// Must run before any other member. _mall and the courier list are assigned before the
		/// site name check, so a rejected call leaves them set but creates no httpRequest.
		/// </summary>
		public void init(판매처 mall)
		{
			사이트택배사목록 = new 사이트택배사목록();
			_mall = mall;

			if (!mall.사이트.이름.Contains("샵N") && !mall.사이트.이름.Contains("스토어팜"))
				throw new Exception("잘못된 인터랙터를 생성하려 했습니다. : " + mall.사이트.이름);

			// <option> 태그가 제대로 처리되지 않는 문제가 있으나, 이를 최초 1회만 실행하도록 해서 해결함.
			HtmlAgilityPack.HtmlNode.ElementsFlags.Remove("option");
			// ElementsFlags is a static dictionary, so these removals change HtmlAgilityPack
			// parsing for the whole process. With the form entry gone, the login form parsed in
			// 로그인 keeps its inputs as child nodes, which its "./input" query needs.
			HtmlAgilityPack.HtmlNode.ElementsFlags.Remove("form");

			InitTalrafenHttpRequest();
		}
		/// <summary>
		/// Replaces the request object, so cookies and headers put on the previous instance are no
		/// longer used. Called by init and by 로그아웃.
		/// </summary>
		private void InitTalrafenHttpRequest()
		{
			httpRequest = new TalrafenHttpRequest();
			httpRequest.Encoding = Encoding.UTF8;
		}
		#endregion
		#region [ISMIE 멤버]
		/// <summary>
		/// 초기화되면 항상 지정해준다!
		/// </summary>
		public 판매처 판매처
		{
			get { return _mall; }
		}
		public string 마지막에러
		{
			get { return lastErr; }
		}
		public IHttpRequest HttpRequest
		{
			get { return httpRequest; }
		}
		#endregion

		#region (상품)주문 <-> (전산)발주서상품
		/// <summary>
		/// Always returns exactly one 발주서상품 per 주문. An added-component kind keeps its option text
		/// as one untitled entry. Empty option text gives 단일상품 with null JSON. Any other text is
		/// parsed by parse정규화옵션 and tagged with the kind. Example: option text "컬러: 네이비" of kind
		/// 옵션상품 gives 선택사항 with one entry titled 컬러 plus 상품종류 옵션상품.
		/// </summary>
		public 발주서상품[] Deserialize발주서상품(주문 주문)
		{
			발주서상품 item = new 발주서상품();
			item.주문일련번호 = 주문.일련번호;
			item.발주서수량 = 주문.수량;
			item.발주서상품텍스트 = 주문.상품.이름;

			// "서브상품(추가구성상품)"는 발주서관리에서 별도의 행으로 주문되지만 상품주문번호가 주상품과 동일하므로 구분이 가능하다.
			// "상품옵션" / "상품선택혜택" / "추가혜택" / "사은품"은 발주서관리의 한 행에 함께 내려온다.

			/*			
			 * 1. 선택사항 존재
			 * 1.1 추가구성상품
			 *     - 상품종류: 추가구성상품
			 *     - 상품옵션: (없음)
			 * 1.2 기본상품
			 *     - 상품종류: 단일상품 또는 옵션상품
			 *     - 상품옵션: 컬러: 네이비 / 사이즈: 250 또는 색상: ㅣ 0
			 * 1.3 사은품
			 *     - 상품종류: 차이 없음
			 *     - 상품옵션: 차이 없음
			 * 2. 선택사항 없음
			 * 2.1 추가구성
			 * 2.2 기본상품
			 * 2.3 사은품
			 */
			JToken tokKind = 주문.발주서라인?.FirstOrDefault(f => (string)f["nm"] == "상품종류")?["val"];
			// A null 발주서라인, a missing 상품종류 entry or a missing val all end as null here, and the
			// option-text checks below then decide the type.
			string strProdKind = (string)tokKind;
			if (strProdKind == "추가구성상품")
			{
				item.발주서상품유형 = 발주서상품유형.추가구성;
				// An added-component product without option text gets no JSON at all;
				// Serialize발주서상품 then appends nothing for it.
				if (!string.IsNullOrEmpty(주문.선택사항?.이름))
				{
					JObject obj = new JObject();
					// Same 옵션목록 shape as parse정규화옵션's output, but without a 구분자 field. For this
					// type, Serialize발주서상품 reads only the first entry's 옵션내용.
					obj["옵션목록"] = new JArray(JObject.FromObject(new { 옵션제목 = "", 옵션내용 = 주문.선택사항.이름 }));
					item.정규화옵션JSON = obj.ToString();
				}
			}
			else if (string.IsNullOrEmpty(주문.선택사항?.이름))
			{
				item.발주서상품유형 = 발주서상품유형.단일상품;
				item.정규화옵션JSON = null;
			}
			else
			{
				item.발주서상품유형 = 발주서상품유형.선택사항;
				JObject jStd = parse정규화옵션(주문.선택사항.이름);
				// The kind sits beside 옵션목록 in the same object; Serialize발주서상품 does not read it
				// back.
				jStd["상품종류"] = strProdKind;
				item.정규화옵션JSON = jStd.ToString();
			}
			// NOTE!!! 옵션이 동일하더라도 서로 다른 상품이 2건 존재한다는 전제
			return new 발주서상품[] { item };
		}
		/// <summary>
		/// Splits option text into 옵션목록 entries holding title, value and separator. Example: "컬러:
		/// 네이비 / 사이즈: 250" matches twice, giving (컬러, 네이비, " / ") and (사이즈, 250, ""). Both matches
		/// are cut from the text, nothing remains, and no extra entry is added. Text without ": ",
		/// such as "빨강", matches nothing and ends as one entry with an empty title.
		/// </summary>
		private JObject parse정규화옵션(string 선택사항텍스트)
		{
			JObject json = new JObject();
			JArray opts = new JArray();

			#region 선택사항
			// The lazy groups make each pair stop at the first ": " and then at the first " / " or
			// the end of the text. The third group keeps " / " so the text can be rebuilt in
			// order.
			MatchCollection matches = Regex.Matches(선택사항텍스트, @"(.+?): (.+?)( \/ |\z)");
			if (matches.Count > 0)
			{
				for (int i = 0; i < matches.Count; i++)
				{
					Match m = matches[i];
					JObject 각각 = new JObject();
					각각["옵션제목"] = m.Groups[1].Value;
					각각["옵션내용"] = m.Groups[2].Value;
					각각["구분자"] = m.Groups[3].Value;
					opts.Add(각각);
					// Cutting each matched piece out of the text leaves only what no pair covered
					// for the check below. Replace removes every occurrence of that piece, not
					// just this one.
					선택사항텍스트 = 선택사항텍스트.Replace(m.Groups[0].Value, "");
				}
			}
			// Leftover text becomes one untitled entry, so option text that did not fit the
			// pattern is kept rather than lost.
			if (!string.IsNullOrWhiteSpace(선택사항텍스트))
			{
				JObject 한개 = new JObject();
				한개["옵션제목"] = "";
				한개["옵션내용"] = 선택사항텍스트;
				한개["구분자"] = "";
				opts.Add(한개);
			}
			json["옵션목록"] = opts;
			#endregion

			return json;
		}
		/// <summary>
		/// Builds the 주문 from the first item only. Later items in the sequence are not read, and an
		/// empty sequence makes ElementAt throw. For 선택사항 the entries are joined back as "title:
		/// value" plus separator, so the parse정규화옵션 example comes back as "컬러: 네이비 / 사이즈: 250".
		/// </summary>
		public 주문 Serialize발주서상품(IEnumerable<발주서상품> 발주서상품들)
		{
			주문 result = new 주문();

			StringBuilder 선택사항Text = new StringBuilder();
			발주서상품 frstItem = 발주서상품들.ElementAt(0);

			result.일련번호 = frstItem.주문일련번호;
			result.수량 = frstItem.발주서수량;
			result.상품 = new 상품() { 이름 = frstItem.발주서상품텍스트 };
			switch (frstItem.발주서상품유형)
			{
				case 발주서상품유형.선택사항:
					var ja = ((JArray)JObject.Parse(frstItem.정규화옵션JSON)["옵션목록"]);
					foreach (var jToken in ja)
					{
						// A blank title is skipped together with its ": ", so an untitled leftover
						// entry comes back as plain text.
						if (!string.IsNullOrWhiteSpace((string)jToken["옵션제목"]))
							선택사항Text.Append((string)jToken["옵션제목"] + ": ");
						if (!string.IsNullOrWhiteSpace((string)jToken["옵션내용"]))
							선택사항Text.Append((string)jToken["옵션내용"]);
						// The last pair's separator is empty and is skipped, so the text gets no
						// trailing " / ".
						if (!string.IsNullOrWhiteSpace((string)jToken["구분자"]))
							선택사항Text.Append((string)jToken["구분자"]);
					}
					break;
				case 발주서상품유형.추가구성:
					if (!string.IsNullOrEmpty(frstItem.정규화옵션JSON))
					{
						JObject jStd = JObject.Parse(frstItem.정규화옵션JSON);
						// Reads only the first entry's value, which is the single untitled entry
						// Deserialize발주서상품 writes for this type.
						선택사항Text.Append((string)jStd["옵션목록"][0]["옵션내용"]);
					}
					break;
				case 발주서상품유형.단일상품:
					break;
			}
			// Every path sets 선택사항, including 단일상품, which gets an object with an empty name rather
			// than null.
			result.선택사항 = new 선택사항 { 이름 = 선택사항Text.ToString() };

			return result;
		}
		#endregion

		#region 파싱엔진
		/// <summary>
		/// Sorts rows by ORDER_ID, then PRODUCT_ORDER_ID, compared as strings, so the lines of one
		/// order come out together. A row carrying OPRODUCT_ORDER_PRODUCT_PRODUCT_CLASS is parsed
		/// by JsonToOrdSrc; any other row goes to JsonToOrdSrcOld, which reads older field names.
		/// Null results, from an exception or a zero quantity, are dropped, as is any item that
		/// List.Contains finds equal to one already added.
		/// </summary>
		private List<주문원본> JsonArrayToOrdSrcList(IEnumerable<JObject> arrContent, bool bAutoAccept)
		{
			List<주문원본> ordsrcList = new List<주문원본>();
			foreach (JObject row in arrContent.OrderBy(x => (string)x["ORDER_ID"]).ThenBy(x => (string)x["PRODUCT_ORDER_ID"]))
			{
				주문원본 item;
				if ((string)row["OPRODUCT_ORDER_PRODUCT_PRODUCT_CLASS"] != null) // 신방식
					item = JsonToOrdSrc(row);
				else
					item = JsonToOrdSrcOld(row);
				if (item != null && !ordsrcList.Contains(item))
					ordsrcList.Add(item);
			}
			return ordsrcList;
		}
		
		/// <summary>
		/// Maps one product-order row in the newer field layout to a 주문원본 that holds exactly one
		/// 주문원본상품. Any exception while reading fields is caught at the end, and the method returns
		/// null instead of throwing.
		/// </summary>
		private 주문원본 JsonToOrdSrc(JObject row)
		{
			주문원본 item = new 주문원본();
			try
			{
				#region 주문정보 공통
				string strOrdNo = (string)row["ORDER_ID"];
				string strOrdSubNo = (string)row["PRODUCT_ORDER_ID"];
				string strProdClass = (string)row["OPRODUCT_ORDER_PRODUCT_PRODUCT_CLASS"];
				#endregion

				item.OrdProds = new HashSet<주문원본상품>();

				#region 주문정보 tryGet
				item.주문번호 = strOrdNo;
				item.순번 = strOrdSubNo;
				// Unlike the dates below, the payment time goes straight to
				// FromJsonDateTimeString; if that throws, the catch at the end turns the whole row
				// into null.
				item.주문일자 = webtxt.FromJsonDateTimeString((string)row["PAY_PAY_YMDT"]);
				item.발주확인일 = webtxt.tryGetJsonDateTime(row["PRODUCT_ORDER_PLACING_ORDER_YMDT"]);
				item.상품발송일 = webtxt.tryGetJsonDateTime(row["PRODUCT_ORDER_DISPATCH_OPERATION_YMDT"]);
				item.배송완료일 = webtxt.tryGetJsonDateTime(row["PRODUCT_ORDER_PURCHASE_DECISION_AGGREGATION_OPERATION_YMDT"]);
				item.배송메세지 = webtxt.tryGetString(row["PRODUCT_ORDER_MEMO"]);
				item.배송번호 = webtxt.tryGetString(row["ORDER_DELIVERY_FEE_BUNDLE_GROUP_SEQ"]);
				item.배송비결제금액 = webtxt.tryGetInt(row["ORDER_DELIVERY_FEE_EXPOSURE_AMT_WITH_REMOTE"]);
				// Known codes map directly. Any other code, CASH_ON_DELIVERY_OR_PREPAYED or none
				// included, is settled by the amount: 0 or less gives 무료, and 3000 gives 선불.
				switch (webtxt.tryGetString(row["ORDER_DELIVERY_FEE_RATING_SPECIAL_CASE"]))
				{
					case "FREE": item.배송비형태 = "무료"; break;
					case "CASH_ON_DELIVERY": item.배송비형태 = "착불"; break;
					case "PREPAYED": item.배송비형태 = "선불"; break;
					default: item.배송비형태 = (item.배송비결제금액 <= 0) ? "무료" : "선불"; break;
				}
				if (item.배송비형태 == "착불") item.배송비결제금액 = 0; // 신규추가: 착불건 배송비 금액 0처리
				item.배송비형태사유 = "";
				item.상품명 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_PRODUCT_NAME"]);
				item.상품번호 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_PRODUCT_NO"]);
				item.송장번호 = webtxt.tryGetString(row["DELIVERY_INVOICE_NO"]);
				string strDlvCompanyCode = webtxt.tryGetString(row["DELIVERY_SERVICE_COMPANY"]);
				item.택배사코드 = strDlvCompanyCode;
				// Looks only at entries for this 판매처's site that carry the same code; with no
				// match 택배사이름 stays null.
				item.택배사이름 = 사이트택배사목록.Where(x => x.사이트일련번호 == _mall.사이트.일련번호 && x.코드 == strDlvCompanyCode).Select(x => x.이름).FirstOrDefault();
				item.주문자 = webtxt.tryGetString(row["ORDER_ORDER_MEMBER_NAME"]);
				item.주문자휴대폰 = webtxt.tryGetString(row["ORDER_MEMBER_TELEPHONE_NO"]);
				// Only 10- or 11-character values without a dash are reformatted; see get보정된전화번호.
				item.주문자휴대폰 = get보정된전화번호(item.주문자휴대폰);
				item.주문자전화번호 = webtxt.tryGetString(row["ORDER_MEMBER_TELEPHONE_NO_RF"]);
				item.주문자전화번호 = get보정된전화번호(item.주문자전화번호);
				item.수령자 = webtxt.tryGetString(row["PRODUCT_ORDER_ADDRESS_NAME"]);
				item.휴대폰 = webtxt.tryGetString(row["PRODUCT_ORDER_ADDRESS_TELNO1"]);
				item.전화번호 = webtxt.tryGetString(row["PRODUCT_ORDER_ADDRESS_TELNO2"]);
				item.우편번호 = webtxt.tryGetString(row["PRODUCT_ORDER_ADDRESS_ZIPCODE"]);
				item.주소1 = webtxt.tryGetString(row["PRODUCT_ORDER_ADDRESS_ADDRESS"]);
				// This layout has a single address field, so the detail part is left empty;
				// JsonToOrdSrcOld fills 주소2 from its own field.
				item.주소2 = "";
				item.필수선택 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_OPTION_CONTENTS"]);
				item.판매자상품코드 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_SELLER_OPTION_MANAGEMENT_CODE"]);
				// Four fields are tried in order: option code before product code, and within each
				// the O-prefixed field first. The first non-empty value wins.
				if (string.IsNullOrEmpty(item.판매자상품코드))
					item.판매자상품코드 = webtxt.tryGetString(row["PRODUCT_ORDER_PRODUCT_SELLER_OPTION_MANAGEMENT_CODE"]);
				if (string.IsNullOrEmpty(item.판매자상품코드))
					item.판매자상품코드 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_SELLER_PRODUCT_MANAGEMENT_CODE"]);
				if (string.IsNullOrEmpty(item.판매자상품코드))
					item.판매자상품코드 = webtxt.tryGetString(row["PRODUCT_ORDER_PRODUCT_SELLER_PRODUCT_MANAGEMENT_CODE"]);
				item.사은품 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_GIFT_NAME"]);
				// Holds the same product-order ID as 순번, which is the value 송장번호전송, 발주확인 and 취소승인
				// send.
				item.추가정보1 = strOrdSubNo;
				item.추가정보2 = "";
				#endregion

				#region 복수상품 리스트 처리
				// Claim 존재 시: CLAIM_STATUS_CANCEL, CLAIM_REQUEST_REASON_CANCEL, CANCEL_ESTI_YMDT, CLAIM_REQUEST_YMDT_CANCEL, CLAIM_REQUEST_ADMISSION_YMDT_CANCEL, CANCEL_PROC_YMDT

				주문원본상품 prod = new 주문원본상품();
				prod.접두사 = "";
				// The option text serves as the line's product name and may be empty for products
				// without options.
				prod.상품명 = item.필수선택;
				// SINGLE and SUPPLEMENTED get their own kinds; other classes, such as OPTIONAL and
				// PRICING_OPTIONAL, fall to 기본.
				switch (strProdClass)
				{
					case "SINGLE": prod.구분 = 주문상품포함형태.주상품.ToString(); break;
					case "SUPPLEMENTED": prod.구분 = 주문상품포함형태.추가.ToString(); break;
					default: prod.구분 = 주문상품포함형태.기본.ToString(); break;
				}
				prod.판매처상품명 = prod.상품명;
				prod.정산예정금액 = webtxt.tryGetInt(row["REALTIME_SETTLEMENT_EXPECT_AMOUNT"]);
				prod.결제금액 = webtxt.tryGetInt(row["PRODUCT_ORDER_PRODUCT_PAYMENT_AMOUNT"]);
				// Fee = payment − expected settlement, for example 10000 − 9450 = 550. A missing
				// settlement value counts as 0.
				prod.수수료 = prod.결제금액 - prod.정산예정금액.Value;
				prod.수량 = webtxt.tryGetInt(row["PRODUCT_ORDER_DETAIL_ORDER_QUANTITY"]);
				// A zero quantity leaves 단가 unset instead of dividing by zero. Integer division
				// drops the remainder: 10000 over 3 gives 3333.
				if (prod.수량 > 0)
					prod.단가 = prod.결제금액 / prod.수량;
				item.OrdProds.Add(prod);
				// OrdProds holds the one line added just above, so these sums equal that line's
				// values.
				item.총수량 = item.OrdProds.Sum(x => x.수량);
				item.상품결제금액 = item.OrdProds.Sum(x => x.결제금액); //NOTE!! 해더정보에 포함된 상품금액은 주상품만 있으므로 모두 합해서 다시 구한다.
				item.정산예정금액 = item.OrdProds.Sum(x => x.정산예정금액.Value);
				item.수수료 = item.OrdProds.Sum(x => x.수수료);
				#endregion

				// A zero total quantity drops the row; JsonArrayToOrdSrcList skips null results.
				if (item.총수량 == 0)
				{
					return null;
				}
				item.수량 = item.총수량;

				#region 클레임 처리
				item.취소요청여부 = webtxt.tryGetString(row["CLAIM_STATUS_CANCEL"]) == "CANCEL_REQUEST";
				item.취소요청일 = webtxt.tryGetJsonDateTime(row["CLAIM_REQUEST_OPERATION_YMDT_CANCEL"]);
				//취소요청이거나 취소요청일이 있으면(완) 취소'관련' 정보를 채운다.
				if (item.취소요청여부 || item.취소요청일.HasValue)
				{
					item.취소처리일 = webtxt.tryGetJsonDateTime(row["CLAIM_REQUEST_ADMISSION_OPERATION_YMDT_CANCEL"]);
					// The cancelled quantity is always the whole order quantity; no partial amount
					// is read.
					item.취소수량 = item.수량;
					item.취소상세사유 = ""; // PRODUCT_ORDER_MEMO 아닌 것!
					// Only INTENT_CHANGED, COLOR_AND_SIZE and WRONG_ORDER have their own mapping.
					// Every other code, whether listed below or not, gives 배송지연.
					switch (webtxt.tryGetString(row["CLAIM_REQUEST_REASON_CANCEL"]))
					{
						case "INTENT_CHANGED": item.취소사유 = CS사유.상품변경chg; break; // NOTE!! 스토어팜은 상품변경과 상품추가를 구분하여 받아들이지 않음
						case "COLOR_AND_SIZE":
						case "WRONG_ORDER": item.취소사유 = CS사유.주문실수; break;
						case "PRODUCT_UNSATISFIED":
						case "INCORRECT_INFO":
						default: item.취소사유 = CS사유.배송지연; break; //NOTE 화면상의 문구들은 의미가 불투명하므로, API Reference를 참조하면 더 정확함(https://apicenter.commerce.naver.com/ko/docs/naverpay/enum#CancelReasonType)
													   // INTENT_CHANGED	의사변경/단순변심
													   // SOLD_OUT	재고소진
													   // PROLONGED_SHIPPING	배송지연
													   // CUSTOMER_NOT_FOUND	고객연락두절
													   // UNABLE_TO_DELIVER	구매불가능
													   // GOODS_IS_WRONG	서비스 진행이 곤란한 상황
													   // OTHER	기타
					}
				}
				#endregion
			}
			catch
			{
				item = null;
			}
			return item;
		}
		/// <summary>
		/// Same mapping and same null-on-exception rule as JsonToOrdSrc, for rows without the
		/// O-prefixed product class. Product class, name, number, option text and gift come from
		/// PRODUCT_ORDER_* fields and the receiver from RECEIVER fields, with a separate detail
		/// address. Settlement comes from PRODUCT_ORDER_REALTIME_SETTLEMENT_EXPECT_AMOUNT and the
		/// cancel process date from the refund time.
		/// </summary>
		private 주문원본 JsonToOrdSrcOld(JObject row)
		{
			주문원본 item = new 주문원본();
			try
			{
				#region 주문정보 공통
				string strOrdNo = (string)row["ORDER_ID"];
				string strOrdSubNo = (string)row["PRODUCT_ORDER_ID"];
				string strProdClass = (string)row["PRODUCT_ORDER_PRODUCT_PRODUCT_CLASS"];
				#endregion

				item.OrdProds = new HashSet<주문원본상품>();

				#region 주문정보 tryGet
				item.주문번호 = strOrdNo;
				item.순번 = strOrdSubNo;
				item.주문일자 = webtxt.FromJsonDateTimeString((string)row["PAY_PAY_YMDT"]);
				item.발주확인일 = webtxt.tryGetJsonDateTime(row["PRODUCT_ORDER_PLACING_ORDER_YMDT"]);
				item.상품발송일 = webtxt.tryGetJsonDateTime(row["PRODUCT_ORDER_DISPATCH_OPERATION_YMDT"]);
				item.배송완료일 = webtxt.tryGetJsonDateTime(row["PRODUCT_ORDER_PURCHASE_DECISION_AGGREGATION_OPERATION_YMDT"]);
				item.배송메세지 = webtxt.tryGetString(row["PRODUCT_ORDER_MEMO"]);
				item.배송번호 = webtxt.tryGetString(row["ORDER_DELIVERY_FEE_BUNDLE_GROUP_SEQ"]);
				item.배송비결제금액 = webtxt.tryGetInt(row["ORDER_DELIVERY_FEE_EXPOSURE_AMT_WITH_REMOTE"]);
				switch (webtxt.tryGetString(row["ORDER_DELIVERY_FEE_RATING_SPECIAL_CASE"]))
				{
					case "FREE": item.배송비형태 = "무료"; break;
					case "CASH_ON_DELIVERY": item.배송비형태 = "착불"; break;
					case "PREPAYED": item.배송비형태 = "선불"; break;
					default: item.배송비형태 = (item.배송비결제금액 <= 0) ? "무료" : "선불"; break;
				}
				if (item.배송비형태 == "착불") item.배송비결제금액 = 0; // 신규추가: 착불건 배송비 금액 0처리
				item.배송비형태사유 = "";
				item.상품명 = webtxt.tryGetString(row["PRODUCT_ORDER_DETAIL_PRODUCT_NAME"]);
				item.상품번호 = webtxt.tryGetString(row["PRODUCT_ORDER_DETAIL_PRODUCT_NO"]);
				item.송장번호 = webtxt.tryGetString(row["DELIVERY_INVOICE_NO"]);
				// In this layout the courier code is read from REDELIVERY_COMPANY instead of
				// DELIVERY_SERVICE_COMPANY.
				string strDlvCompanyCode = webtxt.tryGetString(row["REDELIVERY_COMPANY"]);
				item.택배사코드 = strDlvCompanyCode;
				item.택배사이름 = 사이트택배사목록.Where(x => x.사이트일련번호 == _mall.사이트.일련번호 && x.코드 == strDlvCompanyCode).Select(x => x.이름).FirstOrDefault();
				item.주문자 = webtxt.tryGetString(row["ORDER_ORDER_MEMBER_NAME"]);
				item.주문자휴대폰 = webtxt.tryGetString(row["ORDER_MEMBER_TELEPHONE_NO"]);
				item.주문자휴대폰 = get보정된전화번호(item.주문자휴대폰);
				item.주문자전화번호 = webtxt.tryGetString(row["ORDER_MEMBER_TELEPHONE_NO_RF"]);
				item.주문자전화번호 = get보정된전화번호(item.주문자전화번호);
				item.수령자 = webtxt.tryGetString(row["PRODUCT_ORDER_RECEIVER_NAME"]);
				item.휴대폰 = webtxt.tryGetString(row["PRODUCT_ORDER_RECEIVER_TELNO1"]);
				item.전화번호 = webtxt.tryGetString(row["PRODUCT_ORDER_RECEIVER_TELNO2"]);
				item.우편번호 = webtxt.tryGetString(row["PRODUCT_ORDER_RECEIVER_ZIPCODE"]);
				item.주소1 = webtxt.tryGetString(row["PRODUCT_ORDER_RECEIVER_BASE_ADDRESS"]);
				// Only this layout supplies a detail address, so 주소2 is filled here.
				item.주소2 = webtxt.tryGetString(row["PRODUCT_ORDER_RECEIVER_DETAIL_ADDRESS"]);
				item.필수선택 = webtxt.tryGetString(row["PRODUCT_ORDER_DETAIL_OPTION_CONTENTS"]);
				item.판매자상품코드 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_SELLER_OPTION_MANAGEMENT_CODE"]);
				if (string.IsNullOrEmpty(item.판매자상품코드))
					item.판매자상품코드 = webtxt.tryGetString(row["PRODUCT_ORDER_PRODUCT_SELLER_OPTION_MANAGEMENT_CODE"]);
				if (string.IsNullOrEmpty(item.판매자상품코드))
					item.판매자상품코드 = webtxt.tryGetString(row["OPRODUCT_ORDER_PRODUCT_SELLER_PRODUCT_MANAGEMENT_CODE"]);
				if (string.IsNullOrEmpty(item.판매자상품코드))
					item.판매자상품코드 = webtxt.tryGetString(row["PRODUCT_ORDER_PRODUCT_SELLER_PRODUCT_MANAGEMENT_CODE"]);
				item.사은품 = webtxt.tryGetString(row["PRODUCT_ORDER_DETAIL_GFIT_NAME"]);
				item.추가정보1 = strOrdSubNo;
				item.추가정보2 = "";
				#endregion

				#region 복수상품 리스트 처리
				// Claim 존재 시: CLAIM_STATUS_CANCEL, CLAIM_REQUEST_REASON_CANCEL, CANCEL_ESTI_YMDT, CLAIM_REQUEST_YMDT_CANCEL, CLAIM_REQUEST_ADMISSION_YMDT_CANCEL, CANCEL_PROC_YMDT

				주문원본상품 prod = new 주문원본상품();
				prod.접두사 = "";
				prod.상품명 = item.필수선택;
				switch (strProdClass)
				{
					case "SINGLE": prod.구분 = 주문상품포함형태.주상품.ToString(); break;
					case "SUPPLEMENTED": prod.구분 = 주문상품포함형태.추가.ToString(); break;
					default: prod.구분 = 주문상품포함형태.기본.ToString(); break;
				}
				prod.판매처상품명 = prod.상품명;
				prod.정산예정금액 = webtxt.tryGetInt(row["PRODUCT_ORDER_REALTIME_SETTLEMENT_EXPECT_AMOUNT"]);
				prod.결제금액 = webtxt.tryGetInt(row["PRODUCT_ORDER_PRODUCT_PAYMENT_AMOUNT"]);
				prod.수수료 = prod.결제금액 - prod.정산예정금액.Value;
				prod.수량 = webtxt.tryGetInt(row["PRODUCT_ORDER_DETAIL_ORDER_QUANTITY"]);
				if (prod.수량 > 0)
					prod.단가 = prod.결제금액 / prod.수량;
				item.OrdProds.Add(prod);
				item.총수량 = item.OrdProds.Sum(x => x.수량);
				item.상품결제금액 = item.OrdProds.Sum(x => x.결제금액); //NOTE!! 해더정보에 포함된 상품금액은 주상품만 있으므로 모두 합해서 다시 구한다.
				item.정산예정금액 = item.OrdProds.Sum(x => x.정산예정금액.Value);
				item.수수료 = item.OrdProds.Sum(x => x.수수료);
				#endregion

				if (item.총수량 == 0)
				{
					return null;
				}
				item.수량 = item.총수량;

				#region 클레임 처리
				item.취소요청여부 = webtxt.tryGetString(row["CLAIM_STATUS_CANCEL"]) == "CANCEL_REQUEST";
				item.취소요청일 = webtxt.tryGetJsonDateTime(row["CLAIM_REQUEST_OPERATION_YMDT_CANCEL"]);
				//취소요청이거나 취소요청일이 있으면(완) 취소'관련' 정보를 채운다.
				if (item.취소요청여부 || item.취소요청일.HasValue)
				{
					// The cancel process date here is the refund time, not the admission time that
					// JsonToOrdSrc reads.
					item.취소처리일 = webtxt.tryGetJsonDateTime(row["CLAIM_REFUND_OPERATION_YMDT_CANCEL"]);
					item.취소수량 = item.수량;
					item.취소상세사유 = ""; // PRODUCT_ORDER_MEMO 아닌 것!
					switch (webtxt.tryGetString(row["CLAIM_REQUEST_REASON_CANCEL"]))
					{
						case "INTENT_CHANGED": item.취소사유 = CS사유.상품변경chg; break; // NOTE!! 스토어팜은 상품변경과 상품추가를 구분하여 받아들이지 않음
						case "COLOR_AND_SIZE":
						case "WRONG_ORDER": item.취소사유 = CS사유.주문실수; break;
						case "PRODUCT_UNSATISFIED":
						case "INCORRECT_INFO":
						default: item.취소사유 = CS사유.배송지연; break; //NOTE 화면상의 문구들은 의미가 불투명하므로, API Reference를 참조하면 더 정확함(https://apicenter.commerce.naver.com/ko/docs/naverpay/enum#CancelReasonType)
													   // INTENT_CHANGED	의사변경/단순변심
													   // SOLD_OUT	재고소진
													   // PROLONGED_SHIPPING	배송지연
													   // CUSTOMER_NOT_FOUND	고객연락두절
													   // UNABLE_TO_DELIVER	구매불가능
													   // GOODS_IS_WRONG	서비스 진행이 곤란한 상황
													   // OTHER	기타
					}
				}
				#endregion
			}
			catch
			{
				item = null;
			}
			return item;
		}
		/// <summary>
		/// Example: "12345678901" gets a dash after three characters, "123-45678901", then one
		/// before the last four, "123-4567-8901". A 10-character "1234567890" becomes
		/// "123-456-7890". Null, blank, shorter or longer values and values already holding '-'
		/// come back unchanged. Only length is checked, so non-digit characters are dashed the same
		/// way.
		/// </summary>
		private string get보정된전화번호(string p)
		{
			string r = p;
			if (!string.IsNullOrWhiteSpace(p) && 10 <= p.Length && p.Length <= 11 && p.IndexOf('-') == -1)
			{
				r = r.Insert(3, "-");
				r = r.Insert(r.Length - 4, "-");
			}
			return r;
		}
		/// <summary>
		/// Builds the table that 발주서다운로드 saves: a fixed column list in this order, then one row per
		/// JSON object sorted by ORDER_ID and PRODUCT_ORDER_ID. A row is created for every object,
		/// but one that JsonToDataRow fails on is never added, so the table holds only fully
		/// converted rows.
		/// </summary>
		private DataTable JsonArrayToDataTable(IEnumerable<JObject> arrContent)
		{
			DataTable tbl = new DataTable();

			#region 기본 컬럼 추가
			tbl.Columns.Add("결제위치", typeof(string));
			tbl.Columns.Add("상품주문번호", typeof(string));
			tbl.Columns.Add("주문번호", typeof(string));
			tbl.Columns.Add("구매자명", typeof(string));
			tbl.Columns.Add("구매자ID", typeof(string));
			tbl.Columns.Add("수취인명", typeof(string));
			tbl.Columns.Add("주문상태", typeof(string));
			tbl.Columns.Add("주문세부상태", typeof(string));
			tbl.Columns.Add("결제일", typeof(string));
			tbl.Columns.Add("배송방법", typeof(string));
			tbl.Columns.Add("택배사", typeof(string));
			tbl.Columns.Add("송장번호", typeof(string));
			tbl.Columns.Add("발송일", typeof(string));
			tbl.Columns.Add("상품번호", typeof(string));
			tbl.Columns.Add("상품명", typeof(string));
			tbl.Columns.Add("상품종류", typeof(string));
			tbl.Columns.Add("옵션정보", typeof(string));
			tbl.Columns.Add("옵션관리코드", typeof(string));
			// Columns from here on are typed int, so values written to them must convert to int.
			tbl.Columns.Add("수량", typeof(int));
			tbl.Columns.Add("옵션가격", typeof(int));
			tbl.Columns.Add("상품가격", typeof(int));
			tbl.Columns.Add("상품별 할인액", typeof(int));
			tbl.Columns.Add("판매자 부담 할인액", typeof(int));
			tbl.Columns.Add("상품별 총 주문금액", typeof(int));
			tbl.Columns.Add("사은품", typeof(string));
			tbl.Columns.Add("발주확인일", typeof(string));
			tbl.Columns.Add("발송기한", typeof(string));
			tbl.Columns.Add("발송처리일", typeof(string));
			tbl.Columns.Add("송장출력일", typeof(string));
			tbl.Columns.Add("배송비 형태", typeof(string));
			tbl.Columns.Add("배송비 묶음번호", typeof(string));
			tbl.Columns.Add("배송비 유형", typeof(string));
			tbl.Columns.Add("배송비 합계", typeof(int));
			tbl.Columns.Add("지역별 배송비", typeof(int));
			tbl.Columns.Add("배송비 할인액", typeof(int));
			tbl.Columns.Add("판매자 상품코드", typeof(string));
			tbl.Columns.Add("수취인연락처1", typeof(string));
			tbl.Columns.Add("수취인연락처2", typeof(string));
			tbl.Columns.Add("배송지", typeof(string));
			tbl.Columns.Add("구매자연락처", typeof(string));
			tbl.Columns.Add("우편번호", typeof(string));
			tbl.Columns.Add("배송메세지", typeof(string));
			tbl.Columns.Add("출고지", typeof(string));
			tbl.Columns.Add("결제수단", typeof(string));
			tbl.Columns.Add("수수료 과금구분", typeof(string));
			tbl.Columns.Add("수수료결제방식", typeof(string));
			tbl.Columns.Add("결제수수료", typeof(int));
			tbl.Columns.Add("채널수수료", typeof(int));
			tbl.Columns.Add("지식쇼핑 매출연동 수수료", typeof(int));
			tbl.Columns.Add("(구)판매수수료", typeof(int));
			tbl.Columns.Add("정산예정금액", typeof(int));
			tbl.Columns.Add("유입경로", typeof(string));
			tbl.Columns.Add("구매자 주민등록번호", typeof(string));
			tbl.Columns.Add("(수취인연락처1)", typeof(string));
			tbl.Columns.Add("(수취인연락처2)", typeof(string));
			tbl.Columns.Add("(우편번호)", typeof(string));
			tbl.Columns.Add("(기본주소)", typeof(string));
			tbl.Columns.Add("(상세주소)", typeof(string));
			tbl.Columns.Add("(구매자연락처)", typeof(string));
			#endregion

			foreach (JObject jrow in arrContent.OrderBy(x => (string)x["ORDER_ID"]).ThenBy(x => (string)x["PRODUCT_ORDER_ID"]))
			{
				DataRow row = tbl.NewRow();
				if (JsonToDataRow(jrow, row))
					tbl.Rows.Add(row);
			}
			return tbl;
		}
		/// <summary>
		/// Fills every column from one JSON object. It returns false instead of throwing when any
		/// step fails, and the caller then drops the row. Codes become display text through the
		/// get...from코드 helpers. Dates are written as "yyyy-MM-dd HH:mm:ss", except 발송일, which uses
		/// "yyyy.MM.dd"; absent dates become empty strings.
		/// </summary>
		private bool JsonToDataRow(JObject jsonRow, DataRow dataRow)
		{
			try
			{
				dataRow["결제위치"] = webtxt.tryGetString(jsonRow["ORDER_PAY_LOCATION_TYPE"]);
				dataRow["상품주문번호"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_ID"]);
				dataRow["주문번호"] = webtxt.tryGetString(jsonRow["ORDER_ID"]);
				dataRow["구매자명"] = webtxt.tryGetString(jsonRow["ORDER_ORDER_MEMBER_NAME"]);
				dataRow["구매자ID"] = webtxt.tryGetString(jsonRow["ORDER_ORDER_MEMBER_ID"]);
				dataRow["수취인명"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_ADDRESS_NAME"]);
				dataRow["주문상태"] = get주문상태이름from코드(webtxt.tryGetString(jsonRow["ORDER_ORDER_STATUS"]));
				dataRow["주문세부상태"] = get주문세부상태이름from코드(webtxt.tryGetString(jsonRow["ORDER_ORDER_STATUS2"]));
				// Unlike the other dates, the payment time has no empty fallback; if it cannot be
				// read, the catch drops the row.
				dataRow["결제일"] = webtxt.FromJsonDateTimeString((string)jsonRow["PAY_PAY_YMDT"]).ToString("yyyy-MM-dd HH:mm:ss");
				dataRow["배송방법"] = get배송방법이름from코드(webtxt.tryGetString(jsonRow["PRODUCT_ORDER_DELIVERY_METHOD"]));
				// The courier and invoice columns are always written empty, whatever the JSON
				// holds.
				dataRow["택배사"] = "";
				dataRow["송장번호"] = "";
				DateTime? am = webtxt.tryGetJsonDateTime(jsonRow["PRODUCT_ORDER_DISPATCH_OPERATION_YMDT"]);
				dataRow["발송일"] = am == null ? "" : am.Value.ToString("yyyy.MM.dd");
				dataRow["상품번호"] = webtxt.tryGetString(jsonRow["OPRODUCT_ORDER_PRODUCT_PRODUCT_NO"]);
				dataRow["상품명"] = webtxt.tryGetString(jsonRow["OPRODUCT_ORDER_PRODUCT_PRODUCT_NAME"]);
				dataRow["상품종류"] = get상품종류이름from코드(webtxt.tryGetString(jsonRow["OPRODUCT_ORDER_PRODUCT_PRODUCT_CLASS"]));
				dataRow["옵션정보"] = webtxt.tryGetString(jsonRow["OPRODUCT_ORDER_PRODUCT_OPTION_CONTENTS"]);
				// An empty option text falls back to the product name, so the column always
				// carries a value when the name is present.
				if (string.IsNullOrEmpty(dataRow["옵션정보"] as string))
					dataRow["옵션정보"] = dataRow["상품명"];
				// Falls back from the O-prefixed field to the plain one; 판매자 상품코드 below uses the
				// same two-step fallback.
				string strOptCode = webtxt.tryGetString(jsonRow["OPRODUCT_ORDER_PRODUCT_SELLER_OPTION_MANAGEMENT_CODE"]);
				if (string.IsNullOrEmpty(strOptCode))
					strOptCode = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_PRODUCT_SELLER_OPTION_MANAGEMENT_CODE"]);
				dataRow["옵션관리코드"] = strOptCode;
				dataRow["수량"] = webtxt.tryGetInt(jsonRow["PRODUCT_ORDER_DETAIL_ORDER_QUANTITY"]);
				dataRow["옵션가격"] = webtxt.tryGetInt(jsonRow["OPRODUCT_ORDER_PRODUCT_OPTION_AMOUNT"]);
				dataRow["상품가격"] = webtxt.tryGetInt(jsonRow["OPRODUCT_ORDER_PRODUCT_UNIT_PRICE"]);
				dataRow["상품별 할인액"] = webtxt.tryGetInt(jsonRow["PRODUCT_ORDER_DISCOUNT_AMT"]);
				dataRow["판매자 부담 할인액"] = webtxt.tryGetInt(jsonRow["PRODUCT_ORDER_DISCOUNT_SELLER_DISCOUNT_AMT_C2"]);
				dataRow["상품별 총 주문금액"] = webtxt.tryGetInt(jsonRow["PRODUCT_ORDER_PRODUCT_PAYMENT_AMOUNT"]);
				dataRow["사은품"] = webtxt.tryGetString(jsonRow["OPRODUCT_ORDER_PRODUCT_GIFT_NAME"]);
				am = webtxt.tryGetJsonDateTime(jsonRow["PRODUCT_ORDER_PLACING_ORDER_YMDT"]);
				dataRow["발주확인일"] = am == null ? "" : am.Value.ToString("yyyy-MM-dd HH:mm:ss");
				am = webtxt.tryGetJsonDateTime(jsonRow["PRODUCT_ORDER_DISPATCH_DUE_YMDT"]);
				dataRow["발송기한"] = am == null ? "" : am.Value.ToString("yyyy-MM-dd HH:mm:ss");
				am = webtxt.tryGetJsonDateTime(jsonRow["PRODUCT_ORDER_DISPATCH_OPERATION_YMDT"]);
				dataRow["발송처리일"] = am == null ? "" : am.Value.ToString("yyyy-MM-dd HH:mm:ss");
				am = webtxt.tryGetJsonDateTime(jsonRow["DELIVERY_WAYBILL_PRINT_YMDT"]);
				dataRow["송장출력일"] = am == null ? "" : am.Value.ToString("yyyy-MM-dd HH:mm:ss");
				dataRow["배송비 형태"] = get배송비형태이름from코드(webtxt.tryGetString(jsonRow["ORDER_DELIVERY_FEE_RATING_SPECIAL_CASE"]));
				dataRow["배송비 묶음번호"] = webtxt.tryGetString(jsonRow["ORDER_DELIVERY_FEE_BUNDLE_GROUP_SEQ"]);
				dataRow["배송비 유형"] = get배송비유형이름from코드(webtxt.tryGetString(jsonRow["ORDER_DELIVERY_FEE_CLASS"]));
				dataRow["배송비 합계"] = webtxt.tryGetInt(jsonRow["ORDER_DELIVERY_FEE_EXPOSURE_AMT_WITH_REMOTE"]);
				dataRow["지역별 배송비"] = webtxt.tryGetInt(jsonRow["ORDER_DELIVERY_FEE_REMOTE_AREA_COST_CHARGE_AMT"]);
				dataRow["배송비 할인액"] = webtxt.tryGetInt(jsonRow["ORDER_DELIVERY_FEE_DELIVERY_FEE_DISCOUNT_AMT"]);
				string strSellerProdCode = webtxt.tryGetString(jsonRow["OPRODUCT_ORDER_PRODUCT_SELLER_PRODUCT_MANAGEMENT_CODE"]);
				if (string.IsNullOrEmpty(strSellerProdCode))
					strSellerProdCode = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_PRODUCT_SELLER_PRODUCT_MANAGEMENT_CODE"]);
				dataRow["판매자 상품코드"] = strSellerProdCode;
				dataRow["수취인연락처1"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_ADDRESS_TELNO1"]);
				dataRow["수취인연락처2"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_ADDRESS_TELNO2"]);
				dataRow["배송지"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_ADDRESS_ADDRESS"]);
				// Only the buyer number is dash-formatted; the receiver numbers are copied as they
				// arrive.
				dataRow["구매자연락처"] = get보정된전화번호(webtxt.tryGetString(jsonRow["ORDER_MEMBER_TELEPHONE_NO"]));
				dataRow["우편번호"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_ADDRESS_ZIPCODE"]);
				dataRow["배송메세지"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_MEMO"]);
				dataRow["출고지"] = webtxt.tryGetString(jsonRow["PRODUCT_ORDER_TAKING_GOODS_ADDRESS_ADDRESS"]);
				dataRow["결제수단"] = webtxt.tryGetString(jsonRow["PAY_PAY_MEANS_CLASS"]);
				// 수수료 과금구분, 수수료결제방식 and 유입경로 are fixed texts rather than values read from the
				// JSON.
				dataRow["수수료 과금구분"] = "결제수수료";
				dataRow["수수료결제방식"] = "일반상품";
				dataRow["결제수수료"] = webtxt.tryGetInt(jsonRow["REALTIME_SETTLEMENT_PAYMENT_COMMISSION_AMOUNT"]);
				dataRow["채널수수료"] = webtxt.tryGetInt(jsonRow["REALTIME_COMMISSION_CHANNEL_COMMISSION_AMOUNT"]);
				dataRow["지식쇼핑 매출연동 수수료"] = webtxt.tryGetInt(jsonRow["REALTIME_SETTLEMENT_KNOWLEDGE_SHOPPING_COMMISSION_AMOUNT"]);
				dataRow["(구)판매수수료"] = webtxt.tryGetInt(jsonRow["REALTIME_SETTLEMENT_SALE_COMMISSION_AMOUNT"]);
				dataRow["정산예정금액"] = webtxt.tryGetInt(jsonRow["REALTIME_SETTLEMENT_EXPECT_AMOUNT"]);
				dataRow["유입경로"] = "기타";
				dataRow["구매자 주민등록번호"] = "";
				// The bracketed columns copy values already written above, so these lines must
				// stay after those assignments.
				dataRow["(수취인연락처1)"] = dataRow["수취인연락처1"];
				dataRow["(수취인연락처2)"] = dataRow["수취인연락처2"];
				dataRow["(우편번호)"] = dataRow["우편번호"];
				dataRow["(기본주소)"] = dataRow["배송지"];
				dataRow["(상세주소)"] = "";
				dataRow["(구매자연락처)"] = dataRow["구매자연락처"];

				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Maps a delivery method code to its display text; a null or unknown code reaches default
		/// and returns null. The other code helpers below work the same way.
		/// </summary>
		private object get배송방법이름from코드(string 코드)
		{
			switch (코드)
			{
				case "DELIVERY": return "택배,등기,소포";
				case "QUICK_SVC": return "퀵서비스";
				case "VISIT_RECEIPT": return "방문수령";
				case "DIRECT_DELIVERY": return "직접전달";
				default: return null;
			}
		}
		private object get결제수단이름from코드(string 코드)
		{
			switch (코드)
			{
				case "BANK": return "실시간계좌이체";
				case "MOBILE": return "모바일";
				case "CREDIT_CARD": return "신용카드";
				case "VIRTUAL_ACCOUNT": return "무통장입금";
				default: return null;
			}
		}
		/// <summary>
		/// Unlike the switch in JsonToOrdSrc, this helper also names CASH_ON_DELIVERY_OR_PREPAYED.
		/// </summary>
		private object get배송비형태이름from코드(string 코드)
		{
			switch (코드)
			{
				case "FREE": return "무료";
				case "CASH_ON_DELIVERY": return "착불";
				case "CASH_ON_DELIVERY_OR_PREPAYED": return "착불 혹은 선결제";
				case "PREPAYED": return "선결제";
				default: return null;
			}
		}
		private object get배송비유형이름from코드(string 코드)
		{
			switch (코드)
			{
				case "FREE": return "무료";
				case "CONDITIONAL_FREE": return "조건부무료";
				case "SECTION_BY_QUANTITY": return "구간별 부과";
				case "CHARGE": return "유료";
				case "REPEAT_BY_QUANTITY": return "수량별 반복 부과";
				case "CHARGE_BY_QUANTITY": return "수량할증";
				default: return null;
			}
		}
		private object get상품종류이름from코드(string 코드)
		{
			switch (코드)
			{
				case "SUPPLEMENTED": return "추가구성상품";
				case "SINGLE": return "단일상품";
				case "OPTIONAL": return "옵션상품";
				case "PRICING_OPTIONAL": return "조합형옵션상품";
				default: return null;
			}
		}
		/// <summary>
		/// Some codes share a text: WAITING_DISPATCH and DISPATCH_READY both give 발송대기.
		/// </summary>
		private object get주문상태이름from코드(string 코드)
		{
			switch (코드)
			{
				case "NOT_REQUESTED": return "구매확정 미요청건";
				case "EXCHANGE_DELIVERY_REQUEST": return "교환 발송요청";
				case "REQUESTED": return "구매확정 요청완료건";
				case "WAITING_DISPATCH": return "발송대기";
				case "DELIVERED": return "배송완료";
				case "CHANGE_ADDRESS_BEFORE_DISPATCH": return "발송전 배송지 변경";
				case "ALL": return "주문상태 전체";
				case "CANCELED": return "취소";
				case "RETURN": return "반품";
				case "PURCHASE_DECIDED": return "구매확정";
				case "EXCHANGE": return "교환";
				case "DELIVERING": return "배송중";
				case "PAYMENT_WAITING": return "입금대기";
				case "WAITING": return "자동구매확정 대기건";
				case "PURCHASE_DECISION_HOLDBACK": return "구매확정 보류";
				case "ADMIN_CANCEL": return "직권취소";
				case "CANCEL_BEFORE_DISPATCH": return "발송전 취소";
				case "DISPATCH_READY": return "발송대기";
				case "MATTER_ON_DELIVERY": return "배송중 문제";
				default: return null;
			}
		}
		/// <summary>
		/// Several codes share one text, for example NEW_ORDER and NEW_ORDERS both give 신규주문, and
		/// CANCELING_HOLDBACK, RETURNING_HOLDBACK and RETURN_HOLDBACK all give 환불보류.
		/// </summary>
		private object get주문세부상태이름from코드(string 코드)
		{
			switch (코드)
			{
				case "NEW_ORDER": return "신규주문";
				case "PLACE_ORDER": return "발주확인";
				case "PLACE_ORDER_RELEASE": return "발주확인해제";
				case "RETURN_DONE": return "반품완료";
				case "RETURN_REFUND_DELAY_C1": return "반품 환불지연 (C1)";
				case "CANCELING": return "취소중";
				case "EXCHANGE_ADMISSION_DONE": return "교환 승인완료";
				case "RETURN_COLLECT_DONE": return "반품 수거완료";
				case "REFUND_FAIL_NOT_CARD": return "환불실패(카드 외)";
				case "EXCHANGE_DELAYED": return "교환지연";
				case "API_EXCHANGING_ALL": return "교환중";
				case "API_NORMAL": return "정상";
				case "CANCELING_HOLDBACK": return "환불보류";
				case "CANCEL_ALL": return "취소";
				case "EXCHANGE_ALL": return "교환";
				case "PAY_WAIT": return "입금확인중";
				case "RETURN_COLLECTING": return "반품 수거중";
				case "DISPATCH_READY": return "발송대기";
				case "CANCELING_WAITING_REFUND": return "환불대기";
				case "RETURN_COLLECT_DONE_UN_ADMISSION": return "반품 수거완료 미승인";
				case "RETURN_DELAYED": return "반품지연";
				case "EXCHANGE_ADMISSION_DELAYED": return "교환 승인 지연";
				case "DELAYED_DISPATCH": return "발송지연";
				case "API_PURCHASE_DECESION_HOLDBACKING_ALL": return "구매확정보류";
				case "PURCHASE_HOLDBACK_DELAY": return "구매확정 보류 처리지연";
				case "RETURNING": return "반품중";
				case "EXCHANGE_COLLECT_DONE": return "교환 수거완료";
				case "CANCEL_REFUND_DELAY_C1": return "취소 환불지연 (C1)";
				case "REDELIVERY_FAULT": return "재배송 오류건";
				case "RETURN_REQUEST": return "반품요청";
				case "PURCHASE_DECIDE_WAIT": return "구매확정대기";
				case "CANCEL_DONE": return "취소완료";
				case "EXCHANGE_DONE": return "교환완료";
				case "EXCHANGE_COLLECT_DELAYED": return "교환 수거지연";
				case "API_PAY_WAIT": return "입금확인중";
				case "ADMIN_CANCELING": return "직권취소중";
				case "NORMAL": return "정상";
				case "EXCHANGE_PURCHASE_DECIDED_DELAYED": return "교환 구매확정 지연";
				case "CANCEL_REFUND_DELAY": return "취소 환불지연 (C2/통합장바구니)";
				case "PURCHASE_DECISION_ON_HOLDBACK": return "구매결정보류";
				case "CANCEL_BEFORE_DISPATCH": return "발송?? 취소";
				case "PURCHASE_DECISION_REQUEST": return "구매확정요청";
				case "API_RETURNING_ALL": return "반품중";
				case "RETURN_ALL": return "반품";
				case "DELIVERY_READY": return "배송준비중";
				case "API_CANCELING_ALL": return "취소중";
				case "PURCHASE_DECISION_HOLDBACK_ACCEPT": return "구매확정보류 접수";
				case "NEW_ORDERS": return "신규주문";
				case "CANCEL_DELAYED": return "취소지연(자동 환불대기)";
				case "CANCEL_ADMISSION_DELAYED_C1": return "취소승인지연";
				case "DELIVERED": return "배송완료";
				case "RETURN_AUTO_WAITING_REFUND": return "자동 환불대기";
				case "HOLDBACK_RELEASE_DELAY": return "보류 철회 지연";
				case "SALE_COMMISSION_PREPAY": return "주문정보이용수수료과금";
				case "PURCHASE_DECIDED": return "구매확정";
				case "EXCHANGE_FEE_PAY_DELAYED": return "교환비용 결제지연";
				case "RETURNING_HOLDBACK": return "환불보류";
				case "PURCHASE_DECISION_HOLDBACKING": return "구매확정보류";
				case "EXCHANGING_HOLDBACK": return "교환보류";
				case "REFUND_FAIL_CARD": return "환불실패(카드)";
				case "NEW_ORDERS_DELAYED": return "신규주문지연";
				case "RETURN_HOLDBACK": return "환불보류";
				case "RETURNING_WAITING_REFUND": return "환불대기";
				case "PAYED": return "결제완료";
				case "RETURN_ADMISSION_DELAY": return "반품 승인지연 (C1)";
				case "DELIVERY_READY_DELAYED": return "배송준비지연";
				case "EXCHANGE_COLLECTING": return "교환 수거중";
				case "EXCHANGE_HOLDBACK": return "교환보류";
				case "MATTER_ON_DELIVERY": return "배송중 문제";
				case "API_ORERING": return "진행중인 주문";
				case "EXCHANGING": return "교환중";
				case "RETURN_REFUND_DELAY": return "반품 환불지연 (C2/통합장바구니)";
				case "CANCEL_REQUEST": return "신규 취소요청";
				case "CHANGE_ADDRESS_BEFORE_DISPATCH": return "발송전 배송지 변경";
				case "RETURN_ADMISSION_DONE": return "반품 승인완료";
				case "DELIVERING": return "배송중";
				case "EXCHANGE_REQUEST": return "교환요청";
				case "RETURN_ADMISSION_DELAY_BY_SELLER": return "반품 승인지연";
				case "REQUEST_DISPATCH_IN_EXCHANGE": return "교환 발송요청";
				case "PURCHASE_DECISION_HOLDBACK_REDELIVERING": return "구매확정보류 재배송";
				case "EXCHANGE_REDELIVERY_DELAYED_C1": return "교환 재배송 지연";
				case "EXCHANGE_REDELIVERY_DELAYED": return "교환 재배송 지연";
				case "CANCEL_REQUEST_C1": return "신규 취소요청";
				case "CANCEL_ADMISSION_DELAY": return "취소 승인지연 (C1)";
				case "ISSUES_TARGET": return "관리대상";
				case "CANCEL_ADMISSION_DONE_C1": return "취소중(취소 승인완료)";
				default: return null;
			}
		}
		#endregion

		#region 로그인
		/// <summary>
		/// Sends no request; only a non-blank NSI cookie scoped to the base address decides the
		/// result.
		/// </summary>
		public bool Is로그인
		{
			get
			{
				Cookie nsiCookie = httpRequest.CookieContainer.GetCookies(new Uri(cstrUrlBase))["NSI"];
				return (nsiCookie != null && !string.IsNullOrWhiteSpace(nsiCookie.Value));
			}
		}
		/// <summary>
		/// Static, so it is shared by every instance in the process. It holds one lock object per
		/// login ID, so logins for the same account run one at a time. It is itself locked while
		/// the lock object for an ID is looked up or added.
		/// </summary>
		private static Dictionary<string, object> 스토어팜아이디잠금사전 = new Dictionary<string, object>();

		public string 스토어명
		{
			get
			{
				string[] idParts = 판매처?.ESM아이디?.Split(new char[] { '@' });
				if (idParts != null && 0 < idParts.Length)
					return idParts[0];
				else
					return "";
			}
			// Rebuilds the ID from the new name and the current account type, so the suffix
			// survives: setting "shop2" on "myshop@naver" gives "shop2@naver". With no 판매처 the
			// value is dropped.
			set
			{
				if (판매처 != null)
					판매처.ESM아이디 = value + (this.로그인계정종류 == 계정종류.Naver ? "@naver" : "");
			}
		}
		public 계정종류 로그인계정종류
		{
			get
			{
				string[] idParts = 판매처?.ESM아이디?.Split(new char[] { '@' });
				// Only the second '@' part is compared, without regard to case. "x@Naver" counts
				// as Naver, and anything without that part is StoreFarm.
				if (idParts != null && 1 < idParts.Length && idParts[1].ToLower() == "naver")
					return 계정종류.Naver;
				else
					return 계정종류.StoreFarm;
			}
			// Reads 스토어명 before writing, so changing the type keeps the name: Naver on "myshop"
			// gives "myshop@naver", and StoreFarm removes the suffix again.
			set
			{
				if (판매처 != null)
					판매처.ESM아이디 = this.스토어명 + (value == 계정종류.Naver ? "@naver" : "");
			}
		}
		public enum 계정종류 { StoreFarm, Naver }

		/// <summary>
		/// Returns browser steps instead of sending requests itself. The steps open a login page,
		/// wait until it is ready, then fill and submit the form by script. When a store name is
		/// set, they also switch to that store's channel and go to the page for 관련메뉴. A 관련메뉴
		/// without a case leaves the target empty. The StoreFarm type uses the element XPaths from
		/// 판매처.사이트; the Naver type goes through the account login page and back through the seller
		/// callback.
		/// </summary>
		public BrowserAutomationAction[] get자동로그인URL(요약정보항목 관련메뉴)
		{
			List<BrowserAutomationAction> autoActions = new List<BrowserAutomationAction>();

			string nextUrl = "";
			switch (관련메뉴)
			{
				case 요약정보항목.신규발주건: nextUrl = "https://sell.smartstore.naver.com/#/naverpay/sale/delivery"; break;
				case 요약정보항목.발송대기건: nextUrl = "https://sell.smartstore.naver.com/#/naverpay/sale/delivery?summaryInfoType=DELIVERY_READY"; break;
				case 요약정보항목.신규취소: nextUrl = "https://sell.smartstore.naver.com/#/naverpay/claim/cancel?summaryInfoType=CANCEL_REQUEST"; break;
				case 요약정보항목.신규반품: nextUrl = "https://sell.smartstore.naver.com/#/naverpay/claim/return?summaryInfoType=RETURN_REQUEST"; break;
				case 요약정보항목.신규교환: nextUrl = "https://sell.smartstore.naver.com/#/naverpay/claim/exchange?summaryInfoType=EXCHANGE_REQUEST"; break;
				case 요약정보항목.상품문의_최신: nextUrl = "https://sell.smartstore.naver.com/#/comment/"; break;
				case 요약정보항목.고객1대1문의_최신: nextUrl = "https://sell.smartstore.naver.com/#/naverpay/qnas"; break;
			}

			if (this.로그인계정종류 == 계정종류.StoreFarm)
			{
				// The target page travels URL-encoded in the url query, so the site can go there
				// once the login succeeds.
				string loginUrl = "https://sell.smartstore.naver.com/#/login?url=" + HttpUtility.UrlEncode(nextUrl);
				autoActions.Add(new BrowserNavigation() { Url = loginUrl });
				// Waits until the login route is loaded and both document.evaluate and $ exist,
				// since the fill script below calls them.
				string Scrp_isLoginPage = "return (location.href.toLowerCase().indexOf('://sell.smartstore.naver.com/#/login') > 0 && document.evaluate!=undefined && $!=undefined)";
				autoActions.Add(new BrowserWaitForScriptIsTrue() { ScriptToWait = Scrp_isLoginPage });
				StringBuilder autoFillCmd = new StringBuilder();
				autoFillCmd.AppendFormat("var _id = document.evaluate('{0}', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue; \r\n", 판매처.사이트.아이디요소);
				autoFillCmd.AppendFormat("var _pw = document.evaluate('{0}', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue; \r\n", 판매처.사이트.비밀번호요소);
				autoFillCmd.AppendFormat("var _btn = document.evaluate('{0}', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue; \r\n", 판매처.사이트.로그인버튼요소);
				// Backslashes, then single quotes, in the credentials are escaped because the
				// values go inside single-quoted script strings.
				autoFillCmd.AppendFormat("_id.value = '{0}'; _pw.value = '{1}'; \r\n", 판매처.아이디.Replace("\\", "\\\\").Replace("'", "\\'"), 판매처.비밀번호.Replace("\\", "\\\\").Replace("'", "\\'"));
				// Input and change events are fired through $ so the page's own script picks up
				// values that were set directly on the elements.
				autoFillCmd.AppendLine("if($) { $(_id).trigger('input').trigger('change'); $(_pw).trigger('input').trigger('change'); }");
				autoFillCmd.AppendLine("_btn.click();");
				autoActions.Add(new BrowserScriptInjection() { ScriptToInject = autoFillCmd.ToString(), SkipWaiting = true });
			}
			else
			{
				// The target is wrapped twice: first in the seller site's login callback, then,
				// encoded again, as the url of the account login page.
				string nextUrlEncoded = "https://sell.smartstore.naver.com/#/naverLoginCallback?url=" + HttpUtility.UrlEncode(nextUrl);
				string loginUrl = "https://nid.naver.com/nidlogin.login?url=" + HttpUtility.UrlEncode(nextUrlEncoded);
				autoActions.Add(new BrowserNavigation() { Url = loginUrl });
				// The wait ends once $ exists and RSAKey is defined as a function, the check used
				// here for the login page being ready.
				string Scrp_isLoginPage = "return ($ != undefined && typeof(window.RSAKey) === 'function')";
				autoActions.Add(new BrowserWaitForScriptIsTrue() { ScriptToWait = Scrp_isLoginPage });
				StringBuilder autoFillCmd = new StringBuilder();
				autoFillCmd.AppendFormat("$('id').value = '{0}'; $('pw').value = '{1}'; \r\n", 판매처.아이디.Replace("\\", "\\\\").Replace("'", "\\'"), 판매처.비밀번호.Replace("\\", "\\\\").Replace("'", "\\'"));
				autoFillCmd.AppendLine("var _btn = document.evaluate('//*[@id=\"frmNIDLogin\"]/fieldset/input[@type=\"submit\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue;");
				autoFillCmd.AppendLine("_btn.click();");
				autoActions.Add(new BrowserScriptInjection() { ScriptToInject = autoFillCmd.ToString(), SkipWaiting = true });
			}

			// Without a store name the steps end after the submit, and only the url parameter
			// carries the target page.
			if (!string.IsNullOrWhiteSpace(this.스토어명))
			{
				// Waits for the page's loginApiService, which the channel script below needs.
				string ScrpForInit = "return (angular.element(document.body).injector().get('loginApiService') != undefined);";
				autoActions.Add(new BrowserWaitForScriptIsTrue() { ScriptToWait = ScrpForInit, SkipWaiting = true });
				// The script returns true once the store name appears in the element with id
				// seller-lnb. Otherwise it asks loginApiService for the channel list, requests a
				// change to the channel with that name, and returns false for this round.
				StringBuilder ScrpForChange = new StringBuilder();
				ScrpForChange.AppendLine("if (document.getElementById('seller-lnb').innerText.indexOf('" + this.스토어명 + "') >= 0) {");
				ScrpForChange.AppendLine("\treturn true;");
				ScrpForChange.AppendLine("} else {");
				ScrpForChange.AppendLine("\tvar _chsvc = angular.element(document.body).injector().get('loginApiService'); ");
				ScrpForChange.AppendLine("\t_chsvc.channels({}, function(result) { ");
				ScrpForChange.AppendFormat("\tif(result[0]['channelName'] == '{0}') return; \r\n", this.스토어명);
				ScrpForChange.AppendLine("\t\tvar ch = $.grep(result, function(e){ return e.channelName == '" + this.스토어명 + "'; }); ");
				ScrpForChange.AppendLine("\t\tif(ch) _chsvc.changeChannel({roleNo: ch[0].roleNo, channelNo: ch[0].channelNo, url: ''}, function() { }); ");
				ScrpForChange.AppendLine("\t}); ");
				ScrpForChange.AppendLine("\treturn false;");
				ScrpForChange.AppendLine("}");
				autoActions.Add(new BrowserWaitForScriptIsTrue() { ScriptToWait = ScrpForChange.ToString(), SkipWaiting = true });

				// A separate wait confirms the name is shown before the script moves the browser
				// to the target page.
				string ScrpForLogged = "return (document.getElementById('seller-lnb').innerText.indexOf('" + this.스토어명 + "') >= 0);";
				autoActions.Add(new BrowserWaitForScriptIsTrue() { ScriptToWait = ScrpForLogged, SkipWaiting = true });
				autoActions.Add(new BrowserScriptInjection() { ScriptToInject = "location.href='" + nextUrl + "';", SkipWaiting = true });
			}

			return autoActions.ToArray();
		}

		/// <summary>
		/// Returns true at once when Is로그인 already holds. Otherwise, under a lock shared by all
		/// instances with the same _mall.아이디, it posts the credentials for the account type and
		/// reads the X-NCP-LOGIN-INFO header of the last response. It switches channel if needed
		/// and follows the redirect that the header names. Success is decided at the end by Is로그인
		/// again. Any exception is caught, its message goes to 마지막에러, and the method returns false.
		/// </summary>
		public bool 로그인()
		{
			if (this.Is로그인) return true; // Is로그인을 먼저 체크하므로 분량이 많은 로그인페이지를 반복하게하지 않아 유리하다. 
			try
			{
				// A null ID falls back to the empty string, so all such logins share one lock.
				string lockKey = _mall.아이디 ?? "";
				object 아이디잠금;
				// The dictionary is locked only while the per-ID object is found or created. The
				// login below holds just that object, so different IDs can log in at the same
				// time.
				lock (스토어팜아이디잠금사전)
				{
					if (!스토어팜아이디잠금사전.ContainsKey(lockKey))
						스토어팜아이디잠금사전[lockKey] = new object();
					아이디잠금 = 스토어팜아이디잠금사전[lockKey];
				}
				lock (아이디잠금)
				{
					if (this.로그인계정종류 == 계정종류.StoreFarm)
					{
						NameValueCollection loginPostData = GetLoginPostData();
						httpRequest.Referer = cstrUrlBase;
						string url = cstrUrlLoginAction1;
						// The login API takes a JSON body, so the name-value pairs pass through
						// NvcToDictionary and are serialized as one object.
						string data = JsonConvert.SerializeObject(NvcToDictionary(loginPostData, false));
						httpRequest.POST(url, data);
						if (httpRequest.ErrorMessage != null)
							throw new HttpException(httpRequest.ErrorMessage);
					}
					else
					{
						// The script download happens once per instance and is reused by every
						// later account-type login.
						if (string.IsNullOrWhiteSpace(common스크립트))
							common스크립트다운로드();

						httpRequest.Referer = cstrUrlLoginNaverId;
						string postData = getPostDataFor네이버로그인();
						httpRequest.POST(cstrUrlLoginNaverId, postData);
						if (httpRequest.ErrorMessage != null)
							throw new Exception(httpRequest.ErrorMessage);

						//2단계인증
						if (httpRequest.ResultText.Contains("id=\"frmNIDLogin\""))
						{
							// When the response again holds the login form, its inputs are copied,
							// regyn is set to N, and the form is posted to its action, or to the
							// fixed address when it has none.
							HtmlDocument doc = new HtmlDocument();
							doc.LoadHtml(httpRequest.ResultText);
							HtmlNode form = doc.DocumentNode.SelectSingleNode("//form[@id='frmNIDLogin']");
							// SelectNodes gives null when no input matches, and the loop then
							// throws, ending the login with that message.
							HtmlNodeCollection inputs = form.SelectNodes("./input");
							NameValueCollection nvc = HttpUtility.ParseQueryString(string.Empty);
							foreach (HtmlNode input in inputs)
							{
								nvc.Add(input.GetAttributeValue("name", ""), input.GetAttributeValue("value", ""));
							}
							nvc["regyn"] = "N";

							string url = form.GetAttributeValue("action", "https://nid.naver.com/nidlogin.login?svctype=0");
							string data = nvc.ToUrlEncodedString();
							httpRequest.POST(url, data);
							if (httpRequest.ErrorMessage != null)
								throw new Exception(httpRequest.ErrorMessage);
						}

						// The page moves on through a location.replace script rather than an HTTP
						// redirect. Failures in this step are ignored; the init request and the
						// header check below decide the outcome.
						try
						{
							string replaceUrl = getReplaceUrl(httpRequest.ResultText);
							httpRequest.GET(replaceUrl);
							replaceUrl = getReplaceUrl(httpRequest.ResultText); //리다이렉트 한번 더 되는 경우에 대비함
						}
						catch { }
						
						// This GET must stay the last request of this branch, because the header
						// read next comes from the latest response.
						httpRequest.GET(cstrUrlLoginNaverIdInit);
					}

					// The header value is URL-decoded and parsed as JSON; channelName and
					// redirectUrl are read from it below.
					string ncloginJson = HttpUtility.UrlDecode(httpRequest.ResultHeaders["X-NCP-LOGIN-INFO"]);
					// A missing header is reported to the user as wrong credentials.
					if (string.IsNullOrEmpty(ncloginJson))
						throw new Exception("스토어팜 로그인에 실패했습니다.\r\n아이디와 패스워드를 다시 한번 확인해 주세요.");

					JObject jNCLoginInfo = JObject.Parse(ncloginJson);

					#region Channel
					// Skipped when no store name is set or when the session is already on that
					// channel.
					if (!string.IsNullOrWhiteSpace(this.스토어명) && (string)jNCLoginInfo["channelName"] != this.스토어명)
					{
						httpRequest.GET(cstrUrlGetChannels);
						if (httpRequest.ErrorMessage != null)
							throw new HttpException(httpRequest.ErrorMessage);

						JArray arrChannels = JArray.Parse(httpRequest.ResultText);
						JObject channel = (JObject)arrChannels.FirstOrDefault(ch => (string)ch["channelName"] == this.스토어명);
						// The error message lists every channel name returned, so the user can
						// pick a valid 스토어명.
						if (channel == null)
							throw new ApplicationException(this.스토어명 + "는 존재하지 않는 스토어 이름입니다.아래 스토어 이름 중 하나를 지정해주셔야 합니다.\r\n\r\n" + string.Join("\r\n", arrChannels.Select(ch => (string)ch["channelName"])));

						NameValueCollection channelData = GetChangeChannelPostData(channel);
						// The same pairs are sent twice, in the query string and as the JSON body.
						string url = cstrUrlChangeChannel + "?" + ShopN주문조회Url빌더.collectionToPostString(channelData);
						string data = JsonConvert.SerializeObject(NvcToDictionary(channelData, false));
						httpRequest.POST(url, data);
						if (httpRequest.ErrorMessage != null)
							throw new HttpException(httpRequest.ErrorMessage);

						// The login info is taken again from the switch response, so the redirect
						// below uses the new channel's redirectUrl.
						ncloginJson = HttpUtility.UrlDecode(httpRequest.ResultHeaders["X-NCP-LOGIN-INFO"]);
						jNCLoginInfo = JObject.Parse(ncloginJson);
						Thread.Sleep(300);
					}
					#endregion

					#region 이에따른 조치
					// Follows redirectUrl and at most one 302 Location by hand. Errors are
					// ignored, because the cookie check after the lock decides success.
					try
					{
						string strLocation = (string)jNCLoginInfo["redirectUrl"];
						httpRequest.GET(strLocation);
						if (httpRequest.StatusCode == HttpStatusCode.Found)
						{
							if (!string.IsNullOrEmpty(httpRequest.ResultHeaders?["Location"]))
							{
								httpRequest.GET(httpRequest.ResultHeaders["Location"]);
							}
						}
					}
					catch { }
					#endregion
				}
				// Runs after the per-ID lock is released; a missing NSI cookie turns the whole run
				// into a failure with the credentials message.
				if (!this.Is로그인)
					throw new Exception("스토어팜 로그인에 실패했습니다.\r\n아이디와 패스워드를 다시 한번 확인해 주세요.");
				return true;
			}
			catch (Exception ex)
			{
				lastErr = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// Takes the first address starting with http inside location.replace("...") in the page
		/// text, ignoring case. Without one it throws, which 로그인 swallows in its redirect step.
		/// </summary>
		private string getReplaceUrl(string resultText)
		{
			Match m = Regex.Match(resultText, @"location\.replace\(""(http.+?)""\)", RegexOptions.IgnoreCase);
			if (!m.Success)
				throw new ApplicationException("스토어팜 로그인에 실패했습니다.\r\n아이디와 패스워드를 다시 한번 확인해 주세요.\r\n(No redirection url)");
			return m.Groups[1].Value;
		}

		/// <summary>
		/// Loads the account login page with the seller callback and finds the script tag whose src
		/// contains /common.all.js. It downloads that file and keeps its text in common스크립트. It
		/// throws if the tag is not found or the download reports an error, which ends 로그인 with
		/// that message.
		/// </summary>
		private void common스크립트다운로드()
		{
			httpRequest.GET("https://nid.naver.com/nidlogin.login?url=" + HttpUtility.UrlEncode(cstrUrlLoginNaverIdCallbackUrl));
			Match m = Regex.Match(httpRequest.ResultText, "<script type\\=\"text/javascript\" src\\=\"(http.+(\\/common\\.all\\.js).+?)\">", RegexOptions.IgnoreCase);
			if (!m.Success)
				throw new ApplicationException("common.all.js 파일명 해석 불가");
			string common_file = m.Groups[1].Value;
			httpRequest.GET(common_file);
			if (httpRequest.ErrorMessage != null)
				throw new Exception(httpRequest.ErrorMessage);
			common스크립트 = httpRequest.ResultText;
		}
		/// <summary>
		/// Requires a non-blank ID and password before any request is sent. It fetches a
		/// comma-separated key response: the first part is encrypted together with the ID and
		/// password, the second is sent as encnm, and the third and fourth set the RSA public key.
		/// The downloaded script runs in a JavaScript engine, and its RSAKey produces the value
		/// posted as encpw along with fixed form fields.
		/// </summary>
		private string getPostDataFor네이버로그인()
		{
			if (string.IsNullOrWhiteSpace(_mall.아이디)) throw new Exception("판매처 아이디가 설정되지 않았습니다!");
			if (string.IsNullOrWhiteSpace(_mall.비밀번호)) throw new Exception("판매처 비밀번호가 설정되지 않았습니다!");

			httpRequest.GET(cstrUrlLoginNaverIdGetKey);
			// A response with fewer than four parts makes the indexing below throw, ending the
			// login with that error.
			string[] keyParts = httpRequest.ResultText.Split(new char[] { ',' });

			string key_name = keyParts[0];
			string keyhex_name = keyParts[1];
			string modhex = keyParts[2];
			string exphex = keyParts[3];

			string id_enc;
			using (MsieJsEngine jsEngine = new MsieJsEngine(new JsEngineSettings() { EngineMode = JsEngineMode.Auto, UseEcmaScript5Polyfill = false, UseJson2Library = false }))
			{
				// The downloaded script refers to browser globals; these minimal objects let it
				// load without a real page.
				jsEngine.Execute("var navigator = { appName: 'Microsoft Internet Explorer', appVersion: '9.0 (compatible; MSIE 9.0; Windows NT 10.0; WOW64; Trident/7.0; .NET4.0; rv:11.0) like Gecko' , userAgent: 'Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 10.0; WOW64; Trident/7.0; .NET4.0; rv:11.0)'};" +
						"var document = {" +
						"\t  createElement: function(){ return {}; }" +
						"\t, getElementById: function(){ return {}; }" +
						"\t, getElementsByTagName: function(){ return {}; } " +
						", documentElement: {} " +
						" , body: {} " +
						" , cookie: '' };");
				jsEngine.Execute(common스크립트);
				jsEngine.Execute("var rsa = new RSAKey;");
				jsEngine.Execute(string.Format("rsa.setPublic('{0}', '{1}');", modhex, exphex));
				// Backslashes and then single quotes are escaped, so a quote in the ID or password
				// stays part of the quoted script string.
				string jsId = _mall.아이디.Replace("\\", "\\\\").Replace("'", "\\'");
				string jsPw = _mall.비밀번호.Replace("\\", "\\\\").Replace("'", "\\'");
				// getLenChar, defined by the downloaded script, is applied in front of each of the
				// three values, and the concatenated string is encrypted as one piece.
				id_enc = jsEngine.Evaluate<string>(string.Format("rsa.encrypt(getLenChar('{0}') + '{0}' + getLenChar('{1}') + '{1}' + getLenChar('{2}') + '{2}')", key_name, jsId, jsPw));
			}

			// id and pw are sent empty; the credentials travel only inside encpw.
			NameValueCollection postData = HttpUtility.ParseQueryString(string.Empty);
			postData.Add("enctp", "1");
			postData.Add("encpw", id_enc);
			postData.Add("encnm", keyhex_name);
			postData.Add("svctype", "0");
			postData.Add("svc", "");
			postData.Add("viewtype", "0");
			postData.Add("locale", "ko_KR");
			postData.Add("postDataKey", "");
			postData.Add("smart_LEVEL", "1");
			postData.Add("logintp", "");
			postData.Add("url", cstrUrlLoginNaverIdCallbackUrl);
			postData.Add("localechange", "");
			postData.Add("theme_mode", "");
			postData.Add("ls", "");
			postData.Add("pre_id", "");
			postData.Add("resp", "");
			postData.Add("exp", "");
			postData.Add("ru", "");
			postData.Add("id", "");
			postData.Add("pw\t", "");
			return postData.ToUrlEncodedString();
		}
		/// <summary>
		/// Throws before any request when the ID or password is blank. The url value is URL-encoded
		/// here and then serialized into JSON by 로그인, so it arrives encoded inside the JSON body.
		/// </summary>
		private NameValueCollection GetLoginPostData()
		{
			if (string.IsNullOrWhiteSpace(_mall.아이디)) throw new Exception("판매처 아이디가 설정되지 않았습니다!");
			if (string.IsNullOrWhiteSpace(_mall.비밀번호)) throw new Exception("판매처 비밀번호가 설정되지 않았습니다!");
			return new NameValueCollection() { { "id", _mall.아이디 }, { "pw", _mall.비밀번호 }, { "url", HttpUtility.UrlEncode(cstrUrlLoginAction2) } };
		}
		/// <summary>
		/// roleNo and channelNo come from the channel object that 로그인 picked by name; url points at
		/// the dashboard.
		/// </summary>
		private NameValueCollection GetChangeChannelPostData(JObject channel)
		{
			return new NameValueCollection() { { "roleNo", (string)channel["roleNo"] }, { "channelNo", (string)channel["channelNo"] }, { "url", cstrUrlDashboard } };
		}
		/// <summary>
		/// With handleMultipleValuesPerKey set, a key with one value maps to a string and a key
		/// with several values maps to a string array. A null key in nvc makes Dictionary.Add
		/// throw.
		/// </summary>
		public static Dictionary<string, object> NvcToDictionary(NameValueCollection nvc, bool handleMultipleValuesPerKey)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (string key in nvc.Keys)
			{
				if (handleMultipleValuesPerKey)
				{
					string[] values = nvc.GetValues(key);
					if (values.Length == 1)
					{
						result.Add(key, values[0]);
					}
					else
					{
						result.Add(key, values);
					}
				}
				else
				{
					result.Add(key, nvc[key]); // duplicates an existing value will get last value
				}
			}
			return result;
		}
		/// <summary>
		/// Ends the session locally by replacing httpRequest, so Is로그인 then checks the new
		/// request's cookies, and clears the last error. Nothing is sent to the site.
		/// </summary>
		public void 로그아웃()
		{
			InitTalrafenHttpRequest();
			lastErr = "";
		}
		#endregion
		#region [발송처리]
		#region [송장번호전송]
		/// <summary>
		/// Sends the same courier and invoice number for each order's 순번, one request per order.
		/// The first failure throws, and the remaining orders are not sent.
		/// </summary>
		public void 송장번호전송(IEnumerable<주문원본> 주문원본들, 사이트택배사 exp, string invoiceNo)
		{
			foreach (주문원본 ordsrc in 주문원본들)
			{
				단일건송장번호전송(ordsrc.순번, exp, invoiceNo);
			}
		}
		/// <summary>
		/// Checks the courier and invoice first, then posts one dispatch form. For visit pickup the
		/// method is VISIT_RECEIPT, courier and invoice go blank, and the second dispatch address
		/// is used. Known message codes map to short reasons, and a Duplicated code retries once
		/// with the fixed 기타 courier.
		/// </summary>
		private void 단일건송장번호전송(string 주문순번, 사이트택배사 exp, string invoiceNo)
		{
			if (exp == null) throw new Exception("택배사가 선택되지 않았습니다");
			if (string.IsNullOrWhiteSpace(invoiceNo)) throw new Exception("송장번호가 입력되지 않았습니다");
			bool bIsVisitAccept = exp.이름 == "방문수령";

			// The form is built as an indexed list, although only one order is ever sent from
			// here.
			string[] cSaleNoParams = new string[] { 주문순번 };
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("validationSuccess={0}", "true");
			sb.AppendFormat("&onlyValidation={0}", "true");
			for (int i = 0; i < cSaleNoParams.Length; i++)
			{
				sb.AppendFormat("&dispatchForms[{0}].productOrderId={1}", i, cSaleNoParams[i]);
				sb.AppendFormat("&dispatchForms[{0}].searchOrderStatusType={1}", i, "WAITING_DISPATCH");
				// The dispatch date is today's local date; the time of day is not sent.
				sb.AppendFormat("&dispatchForms[{0}].dispatchYmdt={1}", i, DateTime.Today.ToString("yyyy.MM.dd"));
				sb.AppendFormat("&dispatchForms[{0}].deliveryMethodType={1}", i, bIsVisitAccept ? "VISIT_RECEIPT" : "DELIVERY");
				sb.AppendFormat("&dispatchForms[{0}].deliveryCompanyCode={1}", i, bIsVisitAccept ? "" : exp.코드);
				sb.AppendFormat("&dispatchForms[{0}].invoicingNo={1}", i, bIsVisitAccept ? "" : invoiceNo);
			}
			httpRequest.AddHeader("x-requested-with", "XMLHttpRequest");
			httpRequest.Referer = cstrUrlOrderMng;
			string resultText = "";
			// Up to five attempts, one second apart, while the body is blank. After five blank
			// responses nothing can be parsed, and the method throws its generic failure.
			for (int i = 0; i < 5; i++)
			{
				httpRequest.POST(bIsVisitAccept ? cstrUrlOrderDeliver2 : cstrUrlOrderDeliver, sb.ToString());
				resultText = httpRequest.ResultText;
				if (!string.IsNullOrWhiteSpace(resultText))
					break;
				Thread.Sleep(1000);
			}

			// Empty JSON arrays become null before parsing. If dispatchForms is empty, the lookup
			// below then fails inside the try, and the text-based result is kept.
			resultText = Regex.Replace(resultText, @"\[([\r\n\t ]*?)\]", @"null", RegexOptions.Singleline);

			// The text check is the fallback result when the JSON cannot be read; a parsed
			// bSuccess replaces it.
			bool isSuccess = resultText.Contains("건의 발송처리가 완료되었습니다.");
			string errReason = null;
			try
			{
				JObject jobj = JObject.Parse(resultText);
				isSuccess = (bool)jobj["bSuccess"];
				JToken fMsg = jobj["htReturnValue"]["dispatchForms"][0];
				string code = (string)fMsg["firstResultMessage"]["messageCode"];
				string fieldName = (string)fMsg["firstResultMessage"]["fieldName"];
				// alreadyDispatch, Wrong and Duplicated force a failure with their own reason; any
				// other code keeps the bSuccess value.
				if (code == "alreadyDispatch")
				{
					isSuccess = false;
					errReason = "이미발송";
				}
				else if (code == "Wrong")
				{
					// A Wrong code on the productOrderAndClaim field is reported as 유효하지 않은 주문; on
					// any other field it is reported as 오류송장.
					if (fieldName == "productOrderAndClaim")
						errReason = "유효하지 않은 주문";
					else
						errReason = "오류송장";
					isSuccess = false;
				}
				else if (code == "Duplicated")
				{
					// The recursion stops after one extra round: the retry uses 기타, so a second
					// Duplicated takes the else branch and fails.
					if (exp.이름 != "기타")
					{
						try
						{
							사이트택배사 기타 = new 사이트택배사();
							기타.사이트일련번호 = 8; //스토어팜의 고유값
							기타.이름 = "기타";
							기타.코드 = "CH1"; // 사이트별 하드코딩되어있는 값
							기타.택배사일련번호 = 18;

							// An exception from the retry becomes the reason here instead of
							// reaching the outer catch.
							단일건송장번호전송(주문순번, 기타, invoiceNo);
							isSuccess = true;
						}
						catch (Exception ex)
						{
							isSuccess = false;
							errReason = ex.Message;
						}
					}
					else
					{
						isSuccess = false;
						errReason = "중복송장";
					}
				}
			}
			catch { }

			// errReason stays null when only bSuccess or the text check failed, which gives the
			// generic message.
			if (!isSuccess)
				throw new ApplicationException(errReason ?? "송장번호전송 실패");
		}
		#endregion

		#region [발주확인]
		/// <summary>
		/// Confirms all given orders with one post of comma-joined 순번 values; for example "111" and
		/// "222" are sent as productOrderIds=111%2C222. A null or empty sequence returns without a
		/// request, and entries with a blank 순번 are left out. Anything but a JSON true in bSuccess
		/// throws, listing each result's message and resultKey when the response has them.
		/// </summary>
		public void 발주확인(IEnumerable<주문원본> ordsrcs)
		{
			if (ordsrcs == null || ordsrcs.LongCount() == 0)
				return;

			httpRequest.AddHeader("x-requested-with", "XMLHttpRequest");
			IEnumerable<string> productOrderIds = ordsrcs.Where(x => !string.IsNullOrWhiteSpace(x.순번)).Select(x => x.순번);
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("productOrderIds={0}", HttpUtility.UrlEncode(string.Join(",", productOrderIds)));
			sb.AppendFormat("&path={0}", "placeOrder");
			sb.AppendFormat("&onlyValidation={0}", "true");
			sb.AppendFormat("&validationSuccess={0}", "true");
			httpRequest.Referer = cstrUrlOrderMng;
			httpRequest.POST(cstrUrlOrderConfirm, sb.ToString());
			// A response that is not JSON makes Parse throw here, so the caller gets the parse
			// error instead of the listed messages.
			JObject result = JObject.Parse(httpRequest.ResultText);
			JToken tokSuccess = result["bSuccess"];
			if (tokSuccess == null || tokSuccess.Type != JTokenType.Boolean || !(bool)tokSuccess)
			{
				StringBuilder sb2 = new StringBuilder();
				sb2.AppendLine("스토어팜 발주확인 중 오류가 발생했습니다.");
				try
				{
					// Missing or differently shaped results are ignored, so the general message is
					// still thrown.
					foreach (var jitem in result["htReturnValue"]["results"])
					{
						sb2.AppendLine(jitem["message"].ToString() + " : " + jitem["resultKey"].ToString());
					}
				}
				catch { }
				throw new ApplicationException(sb2.ToString());
			}
		}
		#endregion

		#region [요약정보조회]
		/// <summary>
		/// Each requested group costs one GET, so asking for both new and awaiting-dispatch orders
		/// still sends one request. Example: 신규취소 combined with 신규반품 sends two requests and returns
		/// two entries. Flags not tested here add no entry to the result.
		/// </summary>
		public Dictionary<요약정보항목, int> 요약조회(요약정보항목 항목조합)
		{
			Dictionary<요약정보항목, int> 요약정보 = new Dictionary<요약정보항목, int>();
			httpRequest.AddHeader("x-requested-with", "XMLHttpRequest");
			// One request serves both new orders and awaiting dispatch. Only the delivery-method
			// counts are read, and a missing key counts as 0.
			if ((항목조합 & (요약정보항목.신규발주건 | 요약정보항목.발송대기건)) > 0)
			{
				httpRequest.Referer = cstrUrl홈;
				// Counts are read under summaryInfo for the DELIVERY method only. The ?. steps
				// pass null on to tryGetInt when a status key is absent, instead of throwing.
				httpRequest.GET(cstrUrl구발주발송관리카운트);
				JObject jRes = JObject.Parse(httpRequest.ResultText);
				if ((항목조합 & 요약정보항목.신규발주건) == 요약정보항목.신규발주건)
					요약정보.Add(요약정보항목.신규발주건, webtxt.tryGetInt(jRes["htReturnValue"]["summaryInfo"]["NEW_ORDERS"]?["DELIVERY"]));
				if ((항목조합 & 요약정보항목.발송대기건) == 요약정보항목.발송대기건)
					요약정보.Add(요약정보항목.발송대기건, webtxt.tryGetInt(jRes["htReturnValue"]["summaryInfo"]["READY_TO_DISPATCH"]?["DELIVERY"]));
			}
			if ((항목조합 & 요약정보항목.신규취소) == 요약정보항목.신규취소)
			{
				httpRequest.Referer = cstrUrl홈;
				httpRequest.GET(cstrUrl취소관리카운트);
				JObject jRes = JObject.Parse(httpRequest.ResultText);
				요약정보.Add(요약정보항목.신규취소, webtxt.tryGetInt(jRes["htReturnValue"]["summaryInfo"]["cancelClaimNewCnt"]));
			}
			if ((항목조합 & 요약정보항목.신규교환) == 요약정보항목.신규교환)
			{
				httpRequest.Referer = cstrUrl홈;
				httpRequest.GET(cstrUrl교환관리카운트);
				JObject jRes = JObject.Parse(httpRequest.ResultText);
				요약정보.Add(요약정보항목.신규교환, webtxt.tryGetInt(jRes["htReturnValue"]["summaryInfo"]["exchangeRequestCnt"]));
			}
			if ((항목조합 & 요약정보항목.신규반품) == 요약정보항목.신규반품)
			{
				httpRequest.Referer = cstrUrl홈;
				httpRequest.GET(cstrUrl반품관리카운트);
				JObject jRes = JObject.Parse(httpRequest.ResultText);
				요약정보.Add(요약정보항목.신규반품, webtxt.tryGetInt(jRes["htReturnValue"]["summaryInfo"]["returnRequestCnt"]));
			}
			// The inquiry counts sit at the top level of this response, unlike the claim counts,
			// which sit under htReturnValue.summaryInfo.
			if ((항목조합 & (요약정보항목.상품문의_30일 | 요약정보항목.고객1대1문의_30일)) > 0)
			{
				httpRequest.Referer = cstrUrl홈;
				httpRequest.GET(cstrUrl고객응대현황);
				JObject jRes = JObject.Parse(httpRequest.ResultText);
				if ((항목조합 & 요약정보항목.상품문의_30일) == 요약정보항목.상품문의_30일)
					요약정보.Add(요약정보항목.상품문의_30일, webtxt.tryGetInt(jRes["productInquiryCount"]));
				if ((항목조합 & 요약정보항목.고객1대1문의_30일) == 요약정보항목.고객1대1문의_30일)
					요약정보.Add(요약정보항목.고객1대1문의_30일, webtxt.tryGetInt(jRes["customerInquiryCount"]));
			}
			return 요약정보;
		}
		#endregion

		#region [발주서다운로드]
		/// <summary>
		/// The saved sheet has exactly one header row, the column names from JsonArrayToDataTable.
		/// </summary>
		public int 발주서제목행
		{
			get { return 1; }
		}
		/// <summary>
		/// Gets 발주건 orders by payment date, which GetOrders widens with 입금대기 rows, and writes them
		/// without further status filtering. They go as a sheet named 발송처리 into the configured
		/// auto-save folder, and the file path is returned. A missing or empty file is deleted and
		/// an empty array is returned.
		/// </summary>
		public string[] 발주서다운로드()
		{
			프로그램환경설정 config = new 프로그램환경설정();
			// The name carries the 판매처 name and the current time to the second, and is then passed
			// through MakeValidFileName.
			string strFileName = string.Format("{0}_발주서_{1:yyyyMMdd_HHmmss}.xls", this.판매처.이름, DateTime.Now);
			strFileName = strFileName.MakeValidFileName();
			string strFullFileName = Path.Combine(config.발주서자동저장폴더, strFileName);
			주문검색조건 cond = new 주문검색조건
			{
				검색할주문상태 = 주문검색조건.주문상태.발주건,
				검색일자기준 = 주문검색조건.검색일기준.결제일,
			};

			List<JObject> jsonorders = GetOrders(cond);
			DataTable tbl = JsonArrayToDataTable(jsonorders);
			tbl.TableName = "발송처리";
			Dependency.Resolve<IExcel생성기>().createExcel(엑셀엔진.NPOI).saveDataTable(tbl, strFullFileName, true);
			if (File.Exists(strFullFileName) && new FileInfo(strFullFileName).Length > 0)
				return new string[] { strFullFileName };
			else
			{
				// File.Delete does not throw when the file is absent, so a missing file and an
				// empty one both take this branch.
				File.Delete(strFullFileName);
				return new string[0];
			}
		}
		#endregion
		#endregion

		#region [주문조회]
		/// <summary>
		/// Status filtering runs only when a specific order number or 순번 is given; otherwise the
		/// rows are used as GetOrders returns them.
		/// </summary>
		public 주문원본[] 주문조회(주문검색조건 cond)
		{
			List<JObject> jsonorders = GetOrders(cond);
			if (is특정주문조회(cond))
				jsonorders = filterOrderListBy주문상태(jsonorders, cond.검색할주문상태);
			return JsonArrayToOrdSrcList(jsonorders, false).ToArray();
		}
		private bool is특정주문조회(주문검색조건 cond)
		{
			return !string.IsNullOrWhiteSpace(cond.주문순번) || !string.IsNullOrWhiteSpace(cond.주문번호);
		}

		/// <summary>
		/// For 발주건 it first calls itself with the status set to 입금대기 and keeps those rows; finally
		/// restores 발주건 even on an exception. The nested call has another status, so it does not
		/// recurse again. It then posts the query page by page, 500 rows at a time, adding rows
		/// whose ORDER_ID and PRODUCT_ORDER_ID pair is new. It stops on a false bSuccess, an empty
		/// page or a short page: 1200 rows take pages of 500, 500 and 200.
		/// </summary>
		private List<JObject> GetOrders(주문검색조건 cond)
		{
			List<JObject> lstContent = new List<JObject>();
			if (cond.검색할주문상태 == 주문검색조건.주문상태.발주건)
			{
				try
				{
					cond.검색할주문상태 = 주문검색조건.주문상태.입금대기;
					List<JObject> jsonorders = GetOrders(cond);
					lstContent.AddRange(jsonorders);
				}
				finally
				{
					cond.검색할주문상태 = 주문검색조건.주문상태.발주건;
				}
			}
			ShopN주문조회Url빌더 urlb = new ShopN주문조회Url빌더(cond);
			urlb.RowsPerPage = 500;
			urlb.PageNo = 1;
			httpRequest.Referer = cstrUrlOrderMng;
			httpRequest.AddHeader("x-requested-with", "XMLHttpRequest");
			while (true)
			{
				string strUrl = urlb.Url;
				string postdata = urlb.GetPostData();
				string resultText = "";
				// Up to five posts, one second apart, while the body is blank. A body that is
				// still blank makes JObject.Parse throw, and that exception reaches the caller.
				for (int i = 0; i < 5; i++)
				{
					httpRequest.POST(strUrl, postdata);
					resultText = httpRequest.ResultText;
					if (!string.IsNullOrWhiteSpace(resultText))
						break;
					Thread.Sleep(1000);
				}
				JObject jresult = JObject.Parse(resultText);
				JToken success = jresult["bSuccess"];
				if (success == null || success.Type != JTokenType.Boolean || !(bool)success)
					break;
				JObject jPagedResult = (JObject)jresult["htReturnValue"]["pagedResult"];

				JArray content = null;
				// A zero total or non-array content leaves content null, which ends the loop
				// below.
				if ((int)jPagedResult["totalElements"] > 0 && jPagedResult["content"] is JArray)
				{
					content = (JArray)jPagedResult["content"];
					foreach (JObject jobj in content)
					{
						// The whole list is scanned for each row, so the 입금대기 rows added earlier
						// also keep duplicates out.
						if (!lstContent.Exists(x => (string)x["ORDER_ID"] == (string)jobj["ORDER_ID"] && (string)x["PRODUCT_ORDER_ID"] == (string)jobj["PRODUCT_ORDER_ID"]))
							lstContent.Add(jobj);
					}
				}
				if (content == null || content.Count < urlb.RowsPerPage)
					break;
				urlb.PageNo++;
			}
			return lstContent;
		}
		/// <summary>
		/// Filters on ORDER_ORDER_STATUS, alone or with the detail status, or on
		/// CLAIM_STATUS_CANCEL for the cancel states. 전체 returns the list as it is, and any status
		/// without a case, 입금대기 included, throws.
		/// </summary>
		private List<JObject> filterOrderListBy주문상태(List<JObject> arrContent, 주문검색조건.주문상태 주문상태)
		{
			switch (주문상태)
			{
				case 주문검색조건.주문상태.전체:
					break;
				case 주문검색조건.주문상태.신규발송대기:
					arrContent = arrContent.Where(x => (string)x["ORDER_ORDER_STATUS"] == "WAITING_DISPATCH" && (string)x["PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2"] == "NEW_ORDER").ToList();
					break;
				case 주문검색조건.주문상태.발주건:
					// 발주건 accepts rows still waiting for dispatch whose detail status is either
					// PLACE_ORDER or PLACE_ORDER_RELEASE.
					arrContent = arrContent.Where(x => (string)x["ORDER_ORDER_STATUS"] == "WAITING_DISPATCH" && ((string)x["PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2"] == "PLACE_ORDER" || (string)x["PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2"] == "PLACE_ORDER_RELEASE")).ToList();
					break;
				case 주문검색조건.주문상태.배송중:
					arrContent = arrContent.Where(x => (string)x["ORDER_ORDER_STATUS"] == "DELIVERING").ToList();
					break;
				case 주문검색조건.주문상태.배송완료:
					arrContent = arrContent.Where(x => (string)x["ORDER_ORDER_STATUS"] == "DELIVERED").ToList();
					break;
				case 주문검색조건.주문상태.신규취소:
					arrContent = arrContent.Where(x => (string)x["CLAIM_STATUS_CANCEL"] == "CANCEL_REQUEST").ToList();
					break;
				case 주문검색조건.주문상태.취소중:
					arrContent = arrContent.Where(x => (string)x["CLAIM_STATUS_CANCEL"] == "CANCELING").ToList();
					break;
				case 주문검색조건.주문상태.취소완료:
					arrContent = arrContent.Where(x => (string)x["CLAIM_STATUS_CANCEL"] == "CANCEL_DONE").ToList();
					break;
				default:
					throw new Exception("잘못된 검색 조건 - 주문상태");
			}
			return arrContent;
		}
		#endregion
		#region [취소처리]
		public bool 취소처리지원여부
		{
			get { return true; }
		}
		/// <summary>
		/// Approves the cancel for one order's 순번, with the ID in both the URL path and the form.
		/// The message is read before the success check, so a response without results throws from
		/// the indexer rather than with the server's message. A false bSuccess throws the first
		/// result's message.
		/// </summary>
		public void 취소승인(주문원본 ordsrc)
		{
			httpRequest.AddHeader("x-requested-with", "XMLHttpRequest");
			if (httpRequest.Referer != cstrUrlCancelList) httpRequest.Referer = cstrUrlCancelList;
			string[] procidsArr = new string[] { ordsrc.순번 };
			string targetUrl = getUrlFor취소확인(procidsArr);
			string targetData = getPostDataFor취소확인(procidsArr);
			httpRequest.POST(targetUrl, targetData);
			JObject jresult = JObject.Parse(httpRequest.ResultText);
			bool isSuccess = (bool)jresult["bSuccess"];
			string strMsg = (string)jresult["htReturnValue"]["results"][0]["message"];
			if (!isSuccess)
			{
				throw new ApplicationException(strMsg);
			}
		}
		/// <summary>
		/// Only the first ID goes into the path: {"111"} gives the operation address followed by
		/// /111/refund.
		/// </summary>
		private string getUrlFor취소확인(string[] 상품주문번호들)
		{
			return string.Format("{0}/{1}/refund", cstrUrlCancelConfirmSave, 상품주문번호들[0]);
		}
		/// <summary>
		/// Example: {"111"} gives
		/// productOrderIds=111&amp;onlyValidation=true&amp;validationSuccess=true. Several IDs
		/// would be joined with plain commas.
		/// </summary>
		private string getPostDataFor취소확인(string[] 상품주문번호들)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("productOrderIds={0}", string.Join(",", 상품주문번호들));
			sb.AppendFormat("&onlyValidation={0}", "true");
			sb.AppendFormat("&validationSuccess={0}", "true");
			return sb.ToString();
		}
		#endregion
	}
}
