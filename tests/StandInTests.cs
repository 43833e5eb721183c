/*
 * Integration tests that log in against a seller center and read or change its orders through
 * StoreFarm. They run one at a time, since they share that server's orders, the static Dependency
 * registrations and the settings folder. Each test logs in afresh through StoreFarmTests.생성, and
 * lookups by product-order number check both the fields read back and the status each change
 * leaves behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using Talrafen.Contracts.Entities;
using Talrafen.Contracts.Entities.Enums;
using Talrafen.Contracts.Excel;
using Talrafen.Contracts.SMIE;
using Talrafen.Util;
using Talrafen.Util.SMIE;
using Xunit;
using 주문상태 = Talrafen.Contracts.SMIE.주문검색조건.주문상태;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs against the stand-in seller center (stubs/stand-in). Tests that change an order use
    /// orders of 둘째스토어 that no other test reads; 테스트스토어 is only read.
    /// </summary>
    public class StandInTests
    {
        /// <summary>
        /// Fails the test with 마지막에러 as its message, so a refused login shows the server's reason.
        /// </summary>
        internal static StoreFarm 로그인(string 스토어명 = "테스트스토어")
        {
            var storeFarm = StoreFarmTests.생성("seller1", "pass1234", 스토어명);
            Assert.True(storeFarm.로그인(), storeFarm.마지막에러);
            return storeFarm;
        }

        /// <summary>
        /// Looks up one product-order number under one status; the tests expect an empty result
        /// when the order is in another status.
        /// </summary>
        private static 주문원본[] 조회(StoreFarm storeFarm, 주문상태 상태, string 순번)
        {
            return storeFarm.주문조회(new 주문검색조건 { 검색할주문상태 = 상태, 주문순번 = 순번 });
        }

        private static 사이트택배사 택배사(string 코드)
        {
            // Searches every site's carriers by code, which works because no code repeats.
            return new 사이트택배사목록().Single(x => x.코드 == 코드);
        }

        [Fact]
        public void 스토어_계정_로그인과_스토어_전환()
        {
            // Logging in to 둘째스토어 must find that store's orders, so the store switch happens
            // during login.
            Assert.Single(조회(로그인("둘째스토어"), 주문상태.배송중, "2026120210007"));

            var wrong = StoreFarmTests.생성("seller1", "wrong", "");
            Assert.False(wrong.로그인());
            Assert.False(wrong.Is로그인);
            // A refused login returns false, leaves Is로그인 false and explains itself in 마지막에러.
            Assert.Contains("로그인에 실패", wrong.마지막에러);

            var unknown = StoreFarmTests.생성("seller1", "pass1234", "없는스토어");
            Assert.False(unknown.로그인());
            // An unknown store name fails, and the error lists the account's stores one per
            // CRLF-separated line.
            Assert.Contains("테스트스토어\r\n둘째스토어", unknown.마지막에러);
        }

        [Theory]
        [InlineData("naveruser", "naver'pw1")]
        [InlineData("twostep", "twostep1")]
        public void 네이버_계정_로그인과_로그아웃(string 아이디, string 비밀번호)
        {
            // "@naver" gives an empty store name and the naver account kind; one case has a quote
            // in its password.
            var storeFarm = StoreFarmTests.생성(아이디, 비밀번호, "@naver");
            Assert.True(storeFarm.로그인(), storeFarm.마지막에러);
            Assert.True(storeFarm.Is로그인);

            storeFarm.로그아웃();
            Assert.False(storeFarm.Is로그인);

            storeFarm.판매처.비밀번호 = "wrong";
            // The password is read from 판매처 at each login, so changing it on the live object makes
            // the next login fail.
            Assert.False(storeFarm.로그인());
        }

        [Fact]
        public void 요약조회()
        {
            // 511 asks for all nine items, yet the expected map has no entries for the two 최신
            // inquiry counts.
            var 요약 = 로그인().요약조회((요약정보항목)511);

            Assert.Equal(new Dictionary<요약정보항목, int>
            {
                [요약정보항목.신규발주건] = 1,
                [요약정보항목.발송대기건] = 2,
                [요약정보항목.신규취소] = 1,
                [요약정보항목.신규교환] = 1,
                [요약정보항목.신규반품] = 1,
                [요약정보항목.상품문의_30일] = 3,
                [요약정보항목.고객1대1문의_30일] = 1,
            }, 요약);
        }

        [Fact]
        public void 주문조회()
        {
            var storeFarm = 로그인();
            // A seven-day ship-date window must hold exactly one shipped order, whose carrier code
            // is read back as the carrier name.
            var 배송중 = storeFarm.주문조회(new 주문검색조건
            {
                검색할주문상태 = 주문상태.배송중,
                검색일자기준 = 주문검색조건.검색일기준.발송일,
                시작일 = DateTime.Today.AddDays(-7),
                끝일 = DateTime.Today,
            }).Single();
            Assert.Equal("2026120110005", 배송중.순번);
            Assert.Equal("CJ대한통운", 배송중.택배사이름);
            Assert.Equal("010-1234-5678", 배송중.주문자휴대폰);
            Assert.Equal("선불", 배송중.배송비형태);
            Assert.Equal(2475, 배송중.수수료);

            Assert.Single(조회(storeFarm, 주문상태.배송중, "2026120110005"));
            // The same number under 신규발송대기 finds nothing, so the status still narrows a number
            // search.
            Assert.Empty(조회(storeFarm, 주문상태.신규발송대기, "2026120110005"));

            var 취소 = storeFarm.주문조회(new 주문검색조건 { 검색할주문상태 = 주문상태.취소요청 }).Single();
            Assert.Equal("2026120110008", 취소.순번);
            Assert.True(취소.취소요청여부);
            Assert.Equal(CS사유.주문실수, 취소.취소사유);
        }

        [Fact]
        public void 예전_형식의_주문도_모두_읽는다()
        {
            // An order in the older row layout must fill the same fields, including an 추가 product
            // in OrdProds and an order date four days before today.
            var 주문 = 조회(로그인(), 주문상태.발주건, "2026120110003").Single();

            Assert.Equal("2026120100003", 주문.주문번호);
            Assert.Equal("양말", 주문.상품명);
            Assert.Equal("양말 3켤레", 주문.필수선택);
            Assert.Equal("최받음", 주문.수령자);
            Assert.Equal("부산광역시 해운대구 해운대로 2", 주문.주소1);
            Assert.Equal("101동 202호", 주문.주소2);
            Assert.Equal("021-234-5678", 주문.주문자휴대폰);
            Assert.Equal("한진택배", 주문.택배사이름);
            Assert.Equal("손수건", 주문.사은품);
            Assert.Equal("SOCK-3", 주문.판매자상품코드);
            Assert.Equal("착불", 주문.배송비형태);
            Assert.Equal(0, 주문.배송비결제금액);
            Assert.Equal(3, 주문.수량);
            Assert.Equal(500, 주문.수수료);
            Assert.Equal(주문상품포함형태.추가.ToString(), 주문.OrdProds.Single().구분);
            Assert.Equal(DateTime.Today.AddDays(-4), 주문.주문일자.Date);
            Assert.NotNull(주문.발주확인일);
        }

        [Fact]
        public void 발주서다운로드는_발주건과_입금대기건을_저장한다()
        {
            // Registers the same Excel generator that Program registers before any job runs.
            Dependency.Register<IExcel생성기>(new NPOIExcel생성기());
            var storeFarm = 로그인();
            string file = storeFarm.발주서다운로드().Single();
            try
            {
                // The file goes to the configured order-sheet folder, named with the 판매처 이름 "테스트몰"
                // and "_발주서_" followed by 19 more characters.
                Assert.Equal(Path.Combine(new 프로그램환경설정().발주서자동저장폴더, "테스트몰_발주서_"), file.Substring(0, file.Length - 19));
                HSSFWorkbook workbook;
                using (var stream = File.OpenRead(file))
                    workbook = new HSSFWorkbook(stream);
                var sheet = workbook.GetSheet("발송처리");
                Assert.Equal("상품주문번호", sheet.GetRow(storeFarm.발주서제목행 - 1).GetCell(1).StringCellValue);
                // Column 1 of the rows after the header must hold the new orders and the
                // payment-pending one, in that order.
                Assert.Equal(new[] { "2026120110002", "2026120110003", "2026120110004" },
                    Enumerable.Range(storeFarm.발주서제목행, sheet.LastRowNum).Select(i => sheet.GetRow(i).GetCell(1).StringCellValue));
            }
            finally
            {
                // Deletes the workbook even when an assertion above fails.
                File.Delete(file);
            }

            // Downloading the sheet leaves the payment-pending order in its status.
            Assert.Equal("2026120110004", storeFarm.주문조회(new 주문검색조건 { 검색할주문상태 = 주문상태.입금대기 }).Single().순번);
        }

        [Fact]
        public void 발주확인()
        {
            var storeFarm = 로그인("둘째스토어");
            // Confirming a new order moves it to 발주건 and sets 발주확인일.
            storeFarm.발주확인(조회(storeFarm, 주문상태.신규주문, "2026120210001"));
            Assert.NotNull(조회(storeFarm, 주문상태.발주건, "2026120210001").Single().발주확인일);

            // A shipped order can't be confirmed; the exception message carries ": " followed by
            // its 순번.
            var ex = Assert.Throws<ApplicationException>(() => storeFarm.발주확인(조회(storeFarm, 주문상태.배송중, "2026120210007")));
            Assert.Contains(": 2026120210007", ex.Message);
        }

        [Fact]
        public void 송장번호전송()
        {
            var storeFarm = 로그인("둘째스토어");
            // Sending an invoice moves the order to 배송중 with the invoice, the carrier name and
            // today as ship date.
            storeFarm.송장번호전송(조회(storeFarm, 주문상태.발주건, "2026120210003"), 택배사("CJGLS"), "612300000003");
            var 발송 = 조회(storeFarm, 주문상태.배송중, "2026120210003").Single();
            Assert.Equal("612300000003", 발송.송장번호);
            Assert.Equal("CJ대한통운", 발송.택배사이름);
            Assert.Equal(DateTime.Today, 발송.상품발송일);

            storeFarm.송장번호전송(조회(storeFarm, 주문상태.발주건, "2026120210004"), 택배사("VISIT_RECEIPT"), "-");
            // A pickup order sent with "-" keeps an empty invoice number.
            Assert.Equal("", 조회(storeFarm, 주문상태.배송중, "2026120210004").Single().송장번호);

            // The invoice is already on 2026120210007 under the same carrier: it goes again as 기타.
            storeFarm.송장번호전송(조회(storeFarm, 주문상태.발주건, "2026120210005"), 택배사("CJGLS"), "600000000007");
            Assert.Equal("기타", 조회(storeFarm, 주문상태.배송중, "2026120210005").Single().택배사이름);

            // A shipped order fails with "이미발송" and a malformed invoice with "오류송장", and the
            // latter order stays under 발주건.
            Assert.Equal("이미발송", Assert.Throws<ApplicationException>(() =>
                storeFarm.송장번호전송(조회(storeFarm, 주문상태.배송중, "2026120210007"), 택배사("HANJIN"), "1")).Message);
            Assert.Equal("오류송장", Assert.Throws<ApplicationException>(() =>
                storeFarm.송장번호전송(조회(storeFarm, 주문상태.발주건, "2026120210008"), 택배사("HANJIN"), "12-34")).Message);
            Assert.Single(조회(storeFarm, 주문상태.발주건, "2026120210008"));
        }

        [Fact]
        public void 취소승인()
        {
            var storeFarm = 로그인("둘째스토어");
            // Approving a cancel request moves the order to 취소완료 and sets 취소처리일; a shipped order
            // can't be approved.
            storeFarm.취소승인(조회(storeFarm, 주문상태.취소요청, "2026120210009").Single());
            Assert.NotNull(조회(storeFarm, 주문상태.취소완료, "2026120210009").Single().취소처리일);

            Assert.Throws<ApplicationException>(() => storeFarm.취소승인(조회(storeFarm, 주문상태.배송중, "2026120210007").Single()));
        }
    }
}
