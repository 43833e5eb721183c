/*
 * Plain data classes passed between the ordering program and a store site: the site and seller
 * account, the site's carrier codes, order rows read from the seller center with their products,
 * and order-sheet items with their normalized options. They hold no logic; the site code fills and
 * reads them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Talrafen.Contracts.Entities.Enums;

namespace Talrafen.Contracts.Entities
{
	public class 사이트
	{
		public int 일련번호 { get; set; }
		public string 이름 { get; set; }
		/// <summary>
		/// Paths of the login page's elements; the tests give XPath strings such as "//button".
		/// </summary>
		public string 아이디요소 { get; set; }
		public string 비밀번호요소 { get; set; }
		public string 로그인버튼요소 { get; set; }
	}

	public class 판매처
	{
		public 사이트 사이트 { get; set; }
		public string 이름 { get; set; }
		public string 아이디 { get; set; }
		public string 비밀번호 { get; set; }
		/// <summary>
		/// Holds the store name and, after '@', the account kind; StoreFarm reads and rewrites both
		/// parts here, matching "naver" case-insensitively.
		/// </summary>
		public string ESM아이디 { get; set; }
	}

	public class 사이트택배사
	{
		public int 사이트일련번호 { get; set; }
		public int 택배사일련번호 { get; set; }
		public string 이름 { get; set; }
		public string 코드 { get; set; }
	}

	public class 주문원본
	{
		/// <summary>
		/// 주문번호 is the order number and 순번 the product-order number; a number search by 순번 goes out
		/// as PRODUCT_ORDER_NO and one by 주문번호 as ORDER_NO.
		/// </summary>
		public string 주문번호 { get; set; }
		public string 순번 { get; set; }
		public DateTime 주문일자 { get; set; }
		/// <summary>
		/// These dates stay null until the step happens; confirming an order fills 발주확인일 and
		/// sending an invoice fills 상품발송일.
		/// </summary>
		public DateTime? 발주확인일 { get; set; }
		public DateTime? 상품발송일 { get; set; }
		public DateTime? 배송완료일 { get; set; }
		public string 배송메세지 { get; set; }
		public string 배송번호 { get; set; }
		public int 배송비결제금액 { get; set; }
		public string 배송비형태 { get; set; }
		public string 배송비형태사유 { get; set; }
		public string 상품명 { get; set; }
		public string 상품번호 { get; set; }
		public string 송장번호 { get; set; }
		public string 택배사코드 { get; set; }
		public string 택배사이름 { get; set; }
		public string 주문자 { get; set; }
		public string 주문자휴대폰 { get; set; }
		public string 주문자전화번호 { get; set; }
		public string 수령자 { get; set; }
		public string 휴대폰 { get; set; }
		public string 전화번호 { get; set; }
		public string 우편번호 { get; set; }
		public string 주소1 { get; set; }
		public string 주소2 { get; set; }
		public string 필수선택 { get; set; }
		public string 판매자상품코드 { get; set; }
		public string 사은품 { get; set; }
		public string 추가정보1 { get; set; }
		public string 추가정보2 { get; set; }
		/// <summary>
		/// Each entry's 구분 holds a 주문상품포함형태 name as text, such as "추가".
		/// </summary>
		public HashSet<주문원본상품> OrdProds { get; set; }
		public int 총수량 { get; set; }
		public int 수량 { get; set; }
		public int 상품결제금액 { get; set; }
		public int 정산예정금액 { get; set; }
		public int 수수료 { get; set; }
		/// <summary>
		/// Set on orders found under the cancel-request status, together with 취소사유 parsed into the
		/// CS사유 enum.
		/// </summary>
		public bool 취소요청여부 { get; set; }
		public DateTime? 취소요청일 { get; set; }
		public DateTime? 취소처리일 { get; set; }
		public int 취소수량 { get; set; }
		public CS사유 취소사유 { get; set; }
		public string 취소상세사유 { get; set; }
	}

	public class 주문원본상품
	{
		public string 접두사 { get; set; }
		public string 상품명 { get; set; }
		public string 판매처상품명 { get; set; }
		public string 구분 { get; set; }
		public int 수량 { get; set; }
		public int 단가 { get; set; }
		public int 결제금액 { get; set; }
		public int? 정산예정금액 { get; set; }
		public int 수수료 { get; set; }
	}

	public class 상품
	{
		public string 이름 { get; set; }
	}

	public class 선택사항
	{
		public string 이름 { get; set; }
	}

	public class 주문
	{
		public long 일련번호 { get; set; }
		public int 수량 { get; set; }
		public 상품 상품 { get; set; }
		public 선택사항 선택사항 { get; set; }
		/// <summary>
		/// The order-sheet row as a JSON array of {nm, val}.
		/// </summary>
		public JArray 발주서라인 { get; set; }
	}

	/// <summary>
	/// One item of an order sheet; 주문일련번호 carries the order's 일련번호 across a deserialize and
	/// serialize round trip.
	/// </summary>
	public class 발주서상품
	{
		public long 주문일련번호 { get; set; }
		public int 발주서수량 { get; set; }
		public string 발주서상품텍스트 { get; set; }
		public 발주서상품유형 발주서상품유형 { get; set; }
		/// <summary>
		/// For option items a JSON object with an 옵션목록 of 옵션제목/옵션내용 pairs and the 상품종류; null for
		/// single items.
		/// </summary>
		public string 정규화옵션JSON { get; set; }
	}
}

namespace Talrafen.Contracts.Entities.Enums
{
	public enum 발주서상품유형 { 단일상품, 선택사항, 추가구성 }
	public enum 주문상품포함형태 { 기본, 주상품, 추가 }
	public enum CS사유 { 배송지연, 주문실수, 상품변경chg }
}
