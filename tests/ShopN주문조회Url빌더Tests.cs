/*
 * Unit tests of ShopN주문조회Url빌더, which turns a 주문검색조건 into a seller-center URL and form body.
 * Delivery searches post their filter as a form, while cancel searches carry everything in the
 * query string and post nothing.
 */
using System;
using System.Web;
using Talrafen.Contracts.SMIE;
using Talrafen.Util.SMIE;
using Xunit;

namespace Tests
{
    public class ShopN주문조회Url빌더Tests
    {
        [Fact]
        public void 상태조회는_기간과_상태를_폼으로_보낸다()
        {
            // A status search by ship date sends the DELIVERY date range, the DELIVERING status
            // and the paging, so RowsPerPage 100 becomes both ROW_CNT_100 and
            // paging.rowsPerPage=100.
            var builder = new ShopN주문조회Url빌더(new 주문검색조건
            {
                검색할주문상태 = 주문검색조건.주문상태.배송중,
                검색일자기준 = 주문검색조건.검색일기준.발송일,
                시작일 = new DateTime(2024, 3, 1),
                끝일 = new DateTime(2024, 3, 31),
            }) { RowsPerPage = 100, PageNo = 2 };

            Assert.Equal("https://sell.smartstore.naver.com/o/n/sale/delivery/json", builder.Url);
            Assert.Equal("dateRange.type=DELIVERY&dateRange.fromDate=2024.03.01&dateRange.toDate=2024.03.31"
                + "&orderStatus=DELIVERING&detailedOrderStatus=&deliveryMethod=&detailSearchType=&keyword="
                + "&sort.type=RECENTLY_ORDER_YMDT&rowPerPageType=ROW_CNT_100&paging.current=2&paging.rowsPerPage=100&sort.direction=ASC",
                builder.GetPostData());
        }

        [Fact]
        public void 발주건은_결제일로_한달을_찾는다()
        {
            // For ordered orders the date basis becomes PAY_COMPLETED whatever 검색일자기준 says, and
            // with no start day the range starts one month before the end day, landing on the last
            // day of the shorter month.
            var form = HttpUtility.ParseQueryString(new ShopN주문조회Url빌더(new 주문검색조건
            {
                검색할주문상태 = 주문검색조건.주문상태.발주건,
                검색일자기준 = 주문검색조건.검색일기준.발송일,
                끝일 = new DateTime(2024, 3, 31),
            }).GetPostData());

            Assert.Equal("PLACE_ORDER", form["detailedOrderStatus"]);
            Assert.Equal("PAY_COMPLETED", form["dateRange.type"]);
            Assert.Equal("2024.02.29", form["dateRange.fromDate"]);
        }

        [Fact]
        public void 번호조회는_번호만_보낸다()
        {
            // With both numbers set, 주문순번 wins as a PRODUCT_ORDER_NO search, and the status is
            // left empty.
            var form = HttpUtility.ParseQueryString(new ShopN주문조회Url빌더(new 주문검색조건
            {
                검색할주문상태 = 주문검색조건.주문상태.배송중,
                주문순번 = "2024010112345",
                주문번호 = "2024010100001",
            }).GetPostData());

            Assert.Equal("PRODUCT_ORDER_NO", form["detailSearch.type"]);
            Assert.Equal("2024010112345", form["detailSearch.keyword"]);
            Assert.Equal("", form["orderStatus"]);
        }

        [Fact]
        public void 취소조회는_모든_조건을_주소에_싣는다()
        {
            // A cancel search is wholly in the URL, with the start three months before the end day
            // and the defaults of 500 rows on page 1; GetPostData returns an empty string.
            var builder = new ShopN주문조회Url빌더(new 주문검색조건
            {
                검색할주문상태 = 주문검색조건.주문상태.신규취소,
                끝일 = new DateTime(2024, 5, 31),
                주문번호 = "2024010100001",
            });

            Assert.Equal("https://sell.smartstore.naver.com/o/claim/cancel/json?range.type=PAY_COMPLETED"
                + "&range.fromDate=2024.02.29&range.toDate=2024.05.31&productOrder.lastClaim.claimStatus=CANCEL_REQUEST"
                + "&detailSearch.type=ORDER_NO&detailSearch.keyword=2024010100001"
                + "&sort.type=RECENTLY_ORDER_YMDT&rowPerPageType=ROW_CNT_500&paging.current=1&paging.rowsPerPage=500&sort.direction=ASC",
                builder.Url);
            Assert.Equal("", builder.GetPostData());
        }

        [Fact]
        public void 지원하지_않는_단위와_상태는_거절한다()
        {
            // An unsupported page size throws ArgumentException and leaves the default of 500; the
            // 전체 status throws a plain Exception only when the body is built.
            var builder = new ShopN주문조회Url빌더(new 주문검색조건 { 검색할주문상태 = 주문검색조건.주문상태.전체 });

            Assert.Throws<ArgumentException>(() => builder.RowsPerPage = 70);
            Assert.Equal(500, builder.RowsPerPage);
            Assert.Equal("지원하지 않는 검색조건입니다.", Assert.Throws<Exception>(() => builder.GetPostData()).Message);
        }
    }
}
