/*
 * Command-line driver that logs one 스토어팜 seller in and runs the single job named by the fourth
 * argument, printing results to standard output and errors to standard error. The Excel generator
 * is registered first, then a 판매처 built from the arguments goes to StoreFarm.init, and login must
 * succeed before any job runs. Exit code 2 means bad usage or an unknown job, 1 a failed login or
 * an exception from a job, 0 success.
 */
using System;
using System.Linq;
using Talrafen.Contracts.Entities;
using Talrafen.Contracts.Excel;
using Talrafen.Contracts.SMIE;
using Talrafen.Util;
using Talrafen.Util.SMIE;

namespace Example
{
	/// <summary>
	/// Does the ordering program's part: registers the services, makes the 판매처, logs in and runs
	/// one job.
	/// Usage: Example 아이디 비밀번호 스토어명[@naver] JOB [ARG...]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.Error.WriteLine("Example 아이디 비밀번호 스토어명[@naver] 요약조회 | 주문조회 주문상태 [시작일 끝일] [주문번호=…|주문순번=…] | 발주확인 순번… | 송장번호전송 택배사코드 송장번호 순번… | 취소승인 순번 | 발주서다운로드 | 자동로그인 요약정보항목");
				return 2;
			}
			Dependency.Register<IExcel생성기>(new NPOIExcel생성기());
			StoreFarm storeFarm = new StoreFarm();
			// The whole third argument goes to ESM아이디, from which StoreFarm reads the store name
			// and the @naver account kind; 이름 keeps only the part before '@', so "myshop@naver"
			// gives "myshop". Site number 8 is the one the carrier list files its 스토어팜 carriers
			// under.
			storeFarm.init(new 판매처
			{
				사이트 = new 사이트 { 일련번호 = 8, 이름 = "스토어팜" },
				이름 = args[2].Split('@')[0],
				아이디 = args[0],
				비밀번호 = args[1],
				ESM아이디 = args[2],
			});
			if (!storeFarm.로그인())
			{
				Console.Error.WriteLine(storeFarm.마지막에러);
				return 1;
			}
			string[] jobArgs = args.Skip(4).ToArray();
			// Every argument after the job name becomes an order holding only its 순번; the invoice
			// job skips the first two, which are its carrier code and invoice number.
			주문원본[] 주문들 = jobArgs.Select(순번 => new 주문원본 { 순번 = 순번 }).ToArray();
			try
			{
				switch (args[3])
				{
					case "요약조회":
						// Summing all nine flag values (1+2+…+256 = 511) asks for every summary
						// item at once.
						foreach (var 항목 in storeFarm.요약조회((요약정보항목)Enum.GetValues(typeof(요약정보항목)).Cast<int>().Sum()))
							Console.WriteLine($"{항목.Key}: {항목.Value}");
						break;
					case "주문조회":
						주문검색조건 cond = new 주문검색조건 { 검색할주문상태 = (주문검색조건.주문상태)Enum.Parse(typeof(주문검색조건.주문상태), jobArgs[0]) };
						// After the status, "주문번호=" and "주문순번=" (five characters each) set the
						// numbers; the first other argument sets the start day and each later one
						// overwrites the end day.
						foreach (string arg in jobArgs.Skip(1))
						{
							if (arg.StartsWith("주문번호=")) cond.주문번호 = arg.Substring(5);
							else if (arg.StartsWith("주문순번=")) cond.주문순번 = arg.Substring(5);
							else if (cond.시작일 == null) cond.시작일 = DateTime.Parse(arg);
							else cond.끝일 = DateTime.Parse(arg);
						}
						foreach (주문원본 주문 in storeFarm.주문조회(cond))
							Console.WriteLine($"{주문.순번}\t{주문.주문번호}\t{주문.주문일자:yyyy-MM-dd}\t{주문.상품명}\t{주문.필수선택}\t{주문.수량}\t{주문.수령자}\t{주문.택배사이름}\t{주문.송장번호}");
						break;
					case "발주확인":
						storeFarm.발주확인(주문들);
						Console.WriteLine("발주확인: " + string.Join(", ", jobArgs));
						break;
					case "송장번호전송":
						// Single throws when the code is not one of site 8's carriers, and the
						// catch below turns that into exit code 1.
						사이트택배사 택배사 = new 사이트택배사목록().Single(x => x.사이트일련번호 == 8 && x.코드 == jobArgs[0]);
						storeFarm.송장번호전송(주문들.Skip(2), 택배사, jobArgs[1]);
						Console.WriteLine($"송장번호전송: {택배사.이름} {jobArgs[1]}");
						break;
					case "취소승인":
						storeFarm.취소승인(주문들[0]);
						Console.WriteLine("취소승인: " + jobArgs[0]);
						break;
					case "발주서다운로드":
						Console.WriteLine(string.Join(Environment.NewLine, storeFarm.발주서다운로드()));
						break;
					case "자동로그인":
						foreach (BrowserAutomationAction action in storeFarm.get자동로그인URL((요약정보항목)Enum.Parse(typeof(요약정보항목), jobArgs[0])))
							Console.WriteLine($"{action.GetType().Name}: {(action as BrowserNavigation)?.Url ?? (action as BrowserWaitForScriptIsTrue)?.ScriptToWait ?? (action as BrowserScriptInjection)?.ScriptToInject}");
						break;
					default:
						Console.Error.WriteLine("알 수 없는 작업: " + args[3]);
						return 2;
				}
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
