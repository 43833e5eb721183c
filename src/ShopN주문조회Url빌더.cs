/*
 * Builds the request address and form-encoded parameter string for an order-list query from a
 * 주문검색조건 held since construction. Callers set RowsPerPage and PageNo, then read Url and call
 * GetPostData. Both members branch on the same three cancel statuses (취소요청, 취소중, 취소완료): for those,
 * every parameter travels in Url's query string and GetPostData returns an empty string. Other
 * searches use the fixed order-list address and carry their parameters in the body. Both strings
 * are produced by collectionToPostString, and the paging and sort fields come from
 * getCommonQueryArgs, so they reflect the page settings at the moment of the call.
 */
using Talrafen.Contracts.SMIE;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

/// <summary>
/// 쇼핑니 주문조회를 위한 [요청에 필요한 값을 생성하는] 클래스.
/// 
/// Url 과 PostData 를 만들어주는 역할을 해준다.
/// 
/// </summary>
namespace Talrafen.Util.SMIE
{
    public class ShopN주문조회Url빌더
    {
        // ==============================================================================
        // Fields
        // ==============================================================================
        private static readonly string cstrUrlOrderListRequest = "https://sell.smartstore.naver.com/o/n/sale/delivery/json";
        private static readonly string cstrUrlCancelListRequest = "https://sell.smartstore.naver.com/o/claim/cancel/json";
        /// <summary>
        /// The search condition is only assigned in the constructor and is read again on every Url
        /// or GetPostData call.
        /// </summary>
        private 주문검색조건 cond;
        /// <summary>
        /// These are the only page sizes the RowsPerPage setter accepts.
        /// </summary>
        private static readonly int[] allowedPageSize = new int[] { 50, 100, 200, 300, 400, 500 };
        private int pageSize;

        // ==============================================================================
        // properties
        // ==============================================================================
        public int RowsPerPage // 500 까지만 (50, 100, 200, 300, 400, 500)
        {
            get => pageSize;
            set
            {
                // Any other value, for example 150, throws, and pageSize keeps its previous value
                // (500 after construction).
                if (!allowedPageSize.Any(x => x == value))
                {
                    throw new ArgumentException($"{value}개씩 조회는 ShopN에서 지원하는 단위가 아닙니다.");
                }

                pageSize = value;
            }
        }

        /// <summary>
        /// PageNo is not validated. It reaches the request only as paging.current through
        /// getCommonQueryArgs, so keyword searches in the body ignore it.
        /// </summary>
        public int PageNo { get; set; }

        public string Url
        {
            get
            {
                // This status list must match the first branch of GetPostData. If one changes
                // without the other, a cancel search would either gain a body or lose its query
                // string.
                if (cond.검색할주문상태 == 주문검색조건.주문상태.취소요청 ||
                    cond.검색할주문상태 == 주문검색조건.주문상태.취소중 ||
                    cond.검색할주문상태 == 주문검색조건.주문상태.취소완료)
                {
                    // The query string is rebuilt on every read, so changing PageNo or RowsPerPage
                    // changes the next Url value.
                    return $"{cstrUrlCancelListRequest}?{getQueryStringFor취소주문조회()}";
                }
                else
                {
                    return cstrUrlOrderListRequest;
                }
            }
        }

        // ==============================================================================
        // Constructors
        // ==============================================================================
        public ShopN주문조회Url빌더(주문검색조건 cond)
        {
            this.cond = cond;
            // The default is assigned to the field directly, skipping the setter, and 500 is one
            // of the allowed sizes.
            this.pageSize = 500;
            this.PageNo = 1;
        }

        // ==============================================================================
        // methods
        // ==============================================================================
        public string GetPostData()
        {
            string ret;
            // Branch order sets precedence: cancel statuses first, then 주문순번, then 주문번호, then the
            // status list. With both keywords set and a non-cancel status, only 주문순번 is searched,
            // and the status and dates are ignored.
            if (cond.검색할주문상태 == 주문검색조건.주문상태.취소요청 || cond.검색할주문상태 == 주문검색조건.주문상태.취소중 || cond.검색할주문상태 == 주문검색조건.주문상태.취소완료)
            {
                ret = "";   // 취소조회는 POST 메소드 방식이 없다! query string 으로 온다.
            }
            else if (!string.IsNullOrWhiteSpace(cond.주문순번))
            {
                ret = this.getPostDataFor주문순번으로조회();
            }
            else if (!string.IsNullOrWhiteSpace(cond.주문번호))
            {
                ret = this.getPostDataFor주문번호로조회();
            }
            else if (cond.검색할주문상태 == 주문검색조건.주문상태.신규주문 || cond.검색할주문상태 == 주문검색조건.주문상태.주문확인 || cond.검색할주문상태 == 주문검색조건.주문상태.발송지연 || cond.검색할주문상태 == 주문검색조건.주문상태.배송중 || cond.검색할주문상태 == 주문검색조건.주문상태.배송완료 || cond.검색할주문상태 == 주문검색조건.주문상태.입금대기)
            {
                ret = this.getPostDataFor일반주문조회();
            }
            else
            {
                // This is reached when there is no keyword and the status is outside the six
                // statuses above.
                throw new Exception("지원하지 않는 검색조건입니다.");
            }

            return ret;
        }

        /// <summary>
        /// Every value of a multi-valued key becomes its own pair. Key and value are URL-encoded
        /// separately, so "detailSearch.type" with "ORDER_NO" gives detailSearch.type=ORDER_NO, and
        /// an empty value gives orderStatus=.
        /// </summary>
        public static string collectionToPostString(NameValueCollection queryArgs)
        {
            var out_list = from key in queryArgs.AllKeys
                           from value in queryArgs.GetValues(key)
                           select string.Format("{0}={1}",
                               HttpUtility.UrlEncode(key),
                               HttpUtility.UrlEncode(value));

            return string.Join("&", out_list);
        }

        private string getPostDataFor주문순번으로조회()
        {
            // Keyword search by 주문순번 blanks every other filter and sends fixed paging (first page,
            // ROW_CNT_100) instead of RowsPerPage and PageNo.
            var queryArgs = new NameValueCollection
            {
                {"orderStatus", "" },
                {"detailedOrderStatus", "" },
                {"deliveryMethodType", "" },
                {"deviceClassType", "" },
                {"delayDispatchGuideTreatStateType", "" },
                {"detailSearch.type", "PRODUCT_ORDER_NO" },
                {"detailSearch.keyword", cond.주문순번},
                {"dateRange.type", "" },
                {"dateRange.fromDate", "" },
                {"dateRange.toDate", "" },
                {"paging.current", "1" },
                {"rowPerPageType", "ROW_CNT_100" },
                {"sort.type", "RECENTLY_ORDER_YMDT" },
                {"sort.direction", "ASC" },
                {"onlyValidation", "true" }
            };

            return ShopN주문조회Url빌더.collectionToPostString(queryArgs);
        }

        private string getPostDataFor주문번호로조회()
        {
            // This body is identical to the 주문순번 one except that detailSearch.type is ORDER_NO and
            // the keyword is 주문번호.
            var queryArgs = new NameValueCollection
            {
                {"orderStatus", "" },
                {"detailedOrderStatus", "" },
                {"deliveryMethodType", "" },
                {"deviceClassType", "" },
                {"delayDispatchGuideTreatStateType", "" },
                {"detailSearch.type", "ORDER_NO" },
                {"detailSearch.keyword", cond.주문번호},
                {"dateRange.type", "" },
                {"dateRange.fromDate", "" },
                {"dateRange.toDate", "" },
                {"paging.current", "1" },
                {"rowPerPageType", "ROW_CNT_100" },
                {"sort.type", "RECENTLY_ORDER_YMDT" },
                {"sort.direction", "ASC" },
                {"onlyValidation", "true" }
            };

            return ShopN주문조회Url빌더.collectionToPostString(queryArgs);
        }

        private string getPostDataFor일반주문조회()
        {
            var queryArgs = new NameValueCollection();
            // Local copies let the 신규주문 and 주문확인 defaults fill in dates and the date basis without
            // changing cond.
            DateTime? st = cond.시작일;
            DateTime? end = cond.끝일;
            주문검색조건.검색일기준 기준 = cond.검색일자기준;

            // 필드에 주문상태 넣기
            string summaryinfo_type, orderstatus, detailedorderstatus;
            switch (cond.검색할주문상태)
            {
                case 주문검색조건.주문상태.신규주문:
                    summaryinfo_type = "";
                    orderstatus = "WAITING_DISPATCH";
                    detailedorderstatus = "NEW_ORDER";

                    // 조회하는 기본기간은 1개월로 한다.
                    if (!end.HasValue)
                    {
                        end = DateTime.Today;
                    }
                    // If end is missing it becomes today, and a missing start becomes one month
                    // before end. Both ends are then always set for these two statuses, so a date
                    // range is always sent.
                    if (!st.HasValue)
                    {
                        st = end.Value.AddMonths(-1);
                    }
                    // This overrides cond.검색일자기준, so these statuses always filter by payment date.
                    기준 = 주문검색조건.검색일기준.결제일;

                    break;

                case 주문검색조건.주문상태.주문확인:
                    summaryinfo_type = "";
                    orderstatus = "WAITING_DISPATCH";
                    detailedorderstatus = "PLACE_ORDER";

                    // 조회하는 기본기간은 1개월로 한다.
                    if (!end.HasValue)
                    {
                        end = DateTime.Today;
                    }
                    if (!st.HasValue)
                    {
                        st = end.Value.AddMonths(-1);
                    }
                    기준 = 주문검색조건.검색일기준.결제일;

                    break;

                case 주문검색조건.주문상태.취소요청:
                    summaryinfo_type = "CANCEL_BEFORE_DISPATCH";
                    orderstatus = "CANCELED";
                    detailedorderstatus = "CANCEL_REQUEST";
                    break;

                case 주문검색조건.주문상태.취소완료:
                    summaryinfo_type = "CANCEL_BEFORE_DISPATCH";
                    orderstatus = "CANCELED";
                    detailedorderstatus = "CANCEL_DONE";
                    break;

                // For this status and the ones below, a date range is sent only when cond has both
                // 시작일 and 끝일. Otherwise summaryInfoType is sent instead.
                case 주문검색조건.주문상태.발송지연:
                    summaryinfo_type = "DELIVERY_READY_DELAYED";
                    orderstatus = "WAITING_DISPATCH";
                    detailedorderstatus = "DELAY_DISPATCH";
                    break;

                case 주문검색조건.주문상태.배송중:
                    summaryinfo_type = "";
                    orderstatus = "DELIVERING";
                    detailedorderstatus = "";
                    break;

                case 주문검색조건.주문상태.배송완료:
                    summaryinfo_type = "";
                    orderstatus = "DELIVERED";
                    detailedorderstatus = "";
                    break;

                case 주문검색조건.주문상태.입금대기:
                    summaryinfo_type = "";
                    orderstatus = "PAYMENT_WAITING";
                    detailedorderstatus = "";
                    break;

                default:
                    throw new Exception("잘못된 주문상태 검색조건");
            }


            // 기간에 따라서 검색/요약에 필드 채우기
            if (st.HasValue && end.HasValue) // 기간에 맞게 조회
            {
                // Reached only when both ends are set. Any 검색일기준 not listed below throws, and the
                // message includes the value.
                string dateRange_type;
                switch (기준)
                {
                    case 주문검색조건.검색일기준.결제일:
                        dateRange_type = "PAY_COMPLETED";
                        break;

                    case 주문검색조건.검색일기준.발주일:
                        dateRange_type = "ORDERING_CONFIRM";
                        break;

                    case 주문검색조건.검색일기준.취소요청일:
                        dateRange_type = "CANCEL_REQUEST";
                        break;

                    case 주문검색조건.검색일기준.발송일:
                        dateRange_type = "DELIVERY";
                        break;

                    case 주문검색조건.검색일기준.배송완료일:
                        dateRange_type = "DELIVERY_COMPLETED";
                        break;
                        

                    default:
                        throw new Exception($"잘못된 검색일기준 - {기준}");
                }

                queryArgs.Add("dateRange.type", dateRange_type);
                // The dots in the format are literal, giving dot-separated four-digit year, month
                // and day.
                queryArgs.Add("dateRange.fromDate", st.Value.ToString("yyyy.MM.dd"));
                queryArgs.Add("dateRange.toDate", end.Value.ToString("yyyy.MM.dd"));
            }
            else
            {
                // For 배송중, 배송완료 and 입금대기 this sends an empty summaryInfoType, because their
                // summaryinfo_type is "".
                queryArgs.Add("summaryInfoType", summaryinfo_type);
            }

            queryArgs.Add("orderStatus", orderstatus);
            queryArgs.Add("detailedOrderStatus", detailedorderstatus);

            queryArgs.Add("deliveryMethod", "");
            queryArgs.Add("detailSearchType", "");
            queryArgs.Add("keyword", "");
            // The common keys do not appear earlier in this collection, so Add appends them rather
            // than creating second values for existing keys.
            queryArgs.Add(getCommonQueryArgs());

            return ShopN주문조회Url빌더.collectionToPostString(queryArgs);
        }

        private string getQueryStringFor취소주문조회()
        {
            NameValueCollection queryArgs = new NameValueCollection();
            // The cancel search defaults to a three-month window ending today, where 신규주문 and 주문확인
            // use one month.
            var end = cond.끝일.HasValue ? cond.끝일.Value : DateTime.Today;
            var st = cond.시작일.HasValue ? cond.시작일.Value : end.AddMonths(-3);
            string claimStatus, rangeType;

            switch (cond.검색할주문상태)
            {
                case 주문검색조건.주문상태.취소요청:
                    claimStatus = "CANCEL_REQUEST";
                    break;
                case 주문검색조건.주문상태.취소중:
                    claimStatus = "CANCELING";
                    break;
                case 주문검색조건.주문상태.취소완료:
                    claimStatus = "CANCEL_DONE";
                    break;

                default:
                    throw new Exception($"잘못된 검색 조건 - {cond.검색할주문상태}");
            }

            // Only 결제일 maps to PAY_COMPLETED. Every other basis, including 발주일 and 발송일, falls back
            // to CLAIM_REQUEST instead of throwing.
            switch (cond.검색일자기준)
            {
                case 주문검색조건.검색일기준.결제일:
                    rangeType = "PAY_COMPLETED";
                    break;
                case 주문검색조건.검색일기준.취소요청일:
                    rangeType = "CLAIM_REQUEST";
                    break;

                default:
                    rangeType = "CLAIM_REQUEST";
                    break;
            }
            queryArgs.Add("range.type", rangeType);
            queryArgs.Add("range.fromDate", st.ToString("yyyy.MM.dd"));
            queryArgs.Add("range.toDate", end.ToString("yyyy.MM.dd"));
            queryArgs.Add("productOrder.lastClaim.claimStatus", claimStatus);
            // The empty placeholders are added first so the indexer assignments below replace
            // their values in place. When no keyword is present, the keys are still sent, empty.
            queryArgs.Add("detailSearch.type", "");
            queryArgs.Add("detailSearch.keyword", "");

            // 주문순번 takes precedence over 주문번호. Here a whitespace-only keyword counts as present,
            // whereas GetPostData's IsNullOrWhiteSpace check would skip it.
            if (!string.IsNullOrEmpty(cond.주문순번))
            {
                queryArgs["detailSearch.type"] = "PRODUCT_ORDER_NO";
                queryArgs["detailSearch.keyword"]= cond.주문순번;
            }
            else if(!string.IsNullOrEmpty(cond.주문번호))
            {
                queryArgs["detailSearch.type"] = "ORDER_NO";
                queryArgs["detailSearch.keyword"] = cond.주문번호;
            }

            // Paging and sort are appended after the claim filters. None of the keys overlap, so
            // each is sent once.
            queryArgs.Add(getCommonQueryArgs());


            return ShopN주문조회Url빌더.collectionToPostString(queryArgs);
        }

        /// <summary>
        /// A new collection is built on each call, so it reflects current settings. For example,
        /// RowsPerPage 200 and PageNo 3 give rowPerPageType=ROW_CNT_200, paging.current=3 and
        /// paging.rowsPerPage=200.
        /// </summary>
        private NameValueCollection getCommonQueryArgs()
        {
            return new NameValueCollection
            {
                { "sort.type", "RECENTLY_ORDER_YMDT" },
                { "rowPerPageType", $"ROW_CNT_{this.RowsPerPage}" },
                { "paging.current", PageNo.ToString() },
                { "paging.rowsPerPage", RowsPerPage.ToString() },
                { "sort.direction", "ASC" }
            };
        }
    }
}
