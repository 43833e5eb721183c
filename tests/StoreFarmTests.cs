/*
 * Unit tests of StoreFarm that need no login: option text turned into order-sheet items and back,
 * the browser steps of an automatic login, the check on the site, and how the store name and
 * account kind live in ESM아이디. 생성 is shared with the integration tests.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Talrafen.Contracts.Entities;
using Talrafen.Contracts.Entities.Enums;
using Talrafen.Contracts.SMIE;
using Talrafen.Util.SMIE;
using Xunit;

namespace Tests
{
    public class StoreFarmTests
    {
        /// <summary>
        /// Builds an initialized StoreFarm for site 8 with a 판매처 named 테스트몰 and XPath login
        /// elements; it does not log in.
        /// </summary>
        internal static StoreFarm 생성(string 아이디, string 비밀번호, string esm아이디)
        {
            var storeFarm = new StoreFarm();
            storeFarm.init(new 판매처
            {
                이름 = "테스트몰",
                아이디 = 아이디,
                비밀번호 = 비밀번호,
                ESM아이디 = esm아이디,
                사이트 = new 사이트 { 일련번호 = 8, 이름 = "스토어팜", 아이디요소 = "//*[@id=\"id\"]", 비밀번호요소 = "//*[@id=\"pw\"]", 로그인버튼요소 = "//button" },
            });
            return storeFarm;
        }

        /// <summary>
        /// An order with 일련번호 7 and 수량 2 whose only sheet field, 상품종류, picks the item type.
        /// </summary>
        private static 주문 주문(string 선택사항, string 상품종류)
        {
            return new 주문
            {
                일련번호 = 7,
                수량 = 2,
                상품 = new 상품 { 이름 = "운동화" },
                선택사항 = new 선택사항 { 이름 = 선택사항 },
                발주서라인 = new JArray(new JObject { ["nm"] = "상품종류", ["val"] = 상품종류 }),
            };
        }

        [Fact]
        public void 선택사항은_옵션목록으로_나뉘고_되돌아온다()
        {
            var storeFarm = new StoreFarm();
            // "컬러: 네이비 / 사이즈: 250" splits on " / " and then on ": " into title/content pairs, and
            // serializing rebuilds the same text with the order's number, quantity and product.
            var item = storeFarm.Deserialize발주서상품(주문("컬러: 네이비 / 사이즈: 250", "옵션상품")).Single();

            Assert.Equal(발주서상품유형.선택사항, item.발주서상품유형);
            var json = JObject.Parse(item.정규화옵션JSON);
            Assert.Equal(new[] { "컬러", "사이즈" }, json["옵션목록"].Select(o => (string)o["옵션제목"]));
            Assert.Equal(new[] { "네이비", "250" }, json["옵션목록"].Select(o => (string)o["옵션내용"]));
            Assert.Equal("옵션상품", (string)json["상품종류"]);

            var back = storeFarm.Serialize발주서상품(new[] { item });
            Assert.Equal("컬러: 네이비 / 사이즈: 250", back.선택사항.이름);
            Assert.Equal(7, back.일련번호);
            Assert.Equal(2, back.수량);
            Assert.Equal("운동화", back.상품.이름);
        }

        [Fact]
        public void 추가구성상품과_단일상품()
        {
            var storeFarm = new StoreFarm();
            // An 추가구성상품 keeps its text as a whole; a 단일상품 has no option JSON and comes back with
            // an empty option name.
            var 추가 = storeFarm.Deserialize발주서상품(주문("양말 3켤레", "추가구성상품")).Single();
            Assert.Equal(발주서상품유형.추가구성, 추가.발주서상품유형);
            Assert.Equal("양말 3켤레", storeFarm.Serialize발주서상품(new[] { 추가 }).선택사항.이름);

            var 단일 = storeFarm.Deserialize발주서상품(주문("", "단일상품")).Single();
            Assert.Equal(발주서상품유형.단일상품, 단일.발주서상품유형);
            Assert.Null(단일.정규화옵션JSON);
            Assert.Equal("", storeFarm.Serialize발주서상품(new[] { 단일 }).선택사항.이름);
        }

        [Fact]
        public void 스토어_계정의_자동로그인()
        {
            // For a store account, the first step opens the login page with the menu URL encoded
            // as its return address, the third injects the id with its quote escaped, the fifth
            // waits for a script naming the store, and the last navigates to the menu for 신규취소.
            var actions = 생성("seller'1", "pw", "둘째스토어").get자동로그인URL(요약정보항목.신규취소);

            Assert.Equal("https://sell.smartstore.naver.com/#/login?url=https%3a%2f%2fsell.smartstore.naver.com%2f%23%2fnaverpay%2fclaim%2fcancel%3fsummaryInfoType%3dCANCEL_REQUEST",
                ((BrowserNavigation)actions[0]).Url);
            Assert.Contains("_id.value = 'seller\\'1'", ((BrowserScriptInjection)actions[2]).ScriptToInject);
            Assert.Contains("둘째스토어", ((BrowserWaitForScriptIsTrue)actions[4]).ScriptToWait);
            Assert.Equal("location.href='https://sell.smartstore.naver.com/#/naverpay/claim/cancel?summaryInfoType=CANCEL_REQUEST';",
                ((BrowserScriptInjection)actions.Last()).ScriptToInject);
        }

        [Fact]
        public void 네이버_계정의_자동로그인은_스토어명이_없으면_로그인에서_멈춘다()
        {
            // A naver login with no store name ends after three steps, the last not waited on; the
            // nested callback URL is encoded twice, so ':' shows as %253a.
            var actions = 생성("naverid", "pw", "@naver").get자동로그인URL(요약정보항목.신규발주건);

            Assert.StartsWith("https://nid.naver.com/nidlogin.login?url=https%3a%2f%2fsell.smartstore.naver.com%2f%23%2fnaverLoginCallback%3furl%3dhttps%253a",
                ((BrowserNavigation)actions[0]).Url);
            Assert.Equal(3, actions.Length);
            Assert.True(actions[2].SkipWaiting);
        }

        [Fact]
        public void 다른_사이트는_거절한다()
        {
            // init throws a plain Exception naming the rejected site.
            var ex = Assert.Throws<Exception>(() => new StoreFarm().init(new 판매처 { 사이트 = new 사이트 { 이름 = "다른몰" } }));
            Assert.Contains("다른몰", ex.Message);
        }

        [Fact]
        public void 스토어명과_계정종류는_ESM아이디에_담긴다()
        {
            // The "@NAVER" suffix is matched regardless of case; setting 스토어명 rewrites ESM아이디 with
            // "@naver", switching to StoreFarm drops the suffix, and an unknown suffix counts as
            // StoreFarm.
            var storeFarm = 생성("id", "pw", "myshop@NAVER");
            Assert.Equal("myshop", storeFarm.스토어명);
            Assert.Equal(StoreFarm.계정종류.Naver, storeFarm.로그인계정종류);

            storeFarm.스토어명 = "newshop";
            Assert.Equal("newshop@naver", storeFarm.판매처.ESM아이디);
            storeFarm.로그인계정종류 = StoreFarm.계정종류.StoreFarm;
            Assert.Equal("newshop", storeFarm.판매처.ESM아이디);

            storeFarm.판매처.ESM아이디 = "shop@other";
            Assert.Equal(StoreFarm.계정종류.StoreFarm, storeFarm.로그인계정종류);
        }
    }
}
