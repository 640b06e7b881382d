/*
 * Reads the command line passed by a host plugin, resolves the owner window, and allows one
 * running instance per product id through a named system mutex. Inside that lock it turns the
 * remaining arguments into an `UpdateCheck.UpdateInfo` and runs `UpdateInfoForm` with it.
 * `GetUpdateInfo` relies on `Parse` and `ParseBool`, which turn blank or malformed text into 0 or
 * false rather than throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static Prinotix.Bootstrapper;

namespace Prinotix.Manager
{
    static class Program
    {
        private const string APP_GUID = "c0a76b5a-12ab-45c5-b9d9-d693faa6e7b9";

        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// [0] 부모 창 핸들 (-1인 경우 탐색기 창 사용)
        /// [1] Keyshot 플러그인 고유번호
        /// [2] 최대 버전
        /// [3] 현재 버전
        /// [4] 스킵할 버전 Comma(,) 표시
        /// [5] 자동 업데이트 실행
        /// [6] 무조건 버전 체크
        /// [7] 프로그램 내부에서 Full 버전으로 업데이트
        /// [8] Debug모드 베타버전으로 강제 사용
        /// [9] 파일 다운로드를 하는 경우 파일의 전체 경로
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            InitializeDependencies();

            // Without a usable first argument the process exits before any UI or mutex is created.
            if (args == null || args.Length == 0 || string.IsNullOrWhiteSpace(args[0]))
            {
                return;
            }

            if (int.TryParse(args[0], out var productId) == false)
            {
                return;
            }

            if (productId == -1)
            {
                // With -1 the handle of the first "explorer" process's main window is used as the
                // id; if that handle is 0, the first "TOTALCMD64" process's main window handle is
                // tried instead.
                productId = (int)Process.GetProcessesByName("explorer")[0].MainWindowHandle;

                if (productId == 0)
                {
                    productId = (int)Process.GetProcessesByName("TOTALCMD64")[0].MainWindowHandle;
                }
            }

            // The name joins the GUID and the resolved id, so only one instance runs per id. The
            // "Global\" prefix makes the name visible across sessions.
            using (var mutex = new Mutex(false, $@"Global\{APP_GUID}{productId}"))
            {
                // A zero timeout makes this a non-blocking test: if another process holds the
                // mutex, this one prints its arguments and exits.
                if (mutex.WaitOne(0, false) == false)
                {
                    Console.WriteLine($@"Process already exist" + '\n' + string.Join(" ", args));
                    return;
                }

                // Both calls must come before the first form is created;
                // `SetCompatibleTextRenderingDefault` throws once a window exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                var updateInfo = GetUpdateInfo(args);

                Application.Run(new UpdateInfoForm((IntPtr)productId, updateInfo));
            }
        }

        /// <summary>
        /// Reads positions 1 to 7 unconditionally, so `args` needs at least eight entries or
        /// indexing throws. Positions 8 and 9 are optional.
        /// </summary>
        private static UpdateCheck.UpdateInfo GetUpdateInfo(string[] args, int startIndex = 1)
        {
            //Primary -> 1,2300,2300,0,0
            //Other ->  6,2300,0
            var productId = new IntPtr(Parse(args[startIndex]));
            startIndex++;
            var maxVersion = Parse(args[startIndex]);
            startIndex++;
            var currentVersion = args[startIndex];
            startIndex++;
            // For example "2301,,2302" becomes ["2301","2302"], and an empty argument becomes an
            // empty list once blanks are removed.
            var skipVersions = args[startIndex].Split(',').ToList();
            skipVersions.RemoveAll(string.IsNullOrWhiteSpace);
            startIndex++;
            var autoUpdate = ParseBool(args[startIndex]);
            startIndex++;
            var manualCheck = ParseBool(args[startIndex]);
            startIndex++;
            var updateToFull = ParseBool(args[startIndex]);
            startIndex++;
            //오류로 인하여 현재 버전은 Beta를 건너뜀
            if (args.Length > startIndex)
            {
                // Position 8 is parsed only when present and is not passed on. `UpdateInfo` reads
                // its beta flag from version.ini instead.
                var beta = ParseBool(args[startIndex]);
            }
            startIndex++;
            var outputFile = string.Empty;
            if (args.Length > startIndex && string.IsNullOrWhiteSpace(args[startIndex]) == false)
            {
                // A relative path is resolved against the current working directory; a missing or
                // blank argument leaves `outputFile` empty.
                outputFile = Path.GetFullPath(args[startIndex]);
            }

            return new UpdateCheck.UpdateInfo(productId, maxVersion, currentVersion, skipVersions, autoUpdate, manualCheck, updateToFull, outputFile);
        }

        /// <summary>
        /// 정수값으로 파싱
        /// </summary>
        private static int Parse(string arg)
        {
            // Blank text and text that does not parse both yield 0, because `TryParse` leaves the
            // result at 0 on failure.
            if (string.IsNullOrWhiteSpace(arg))
            {
                return 0;
            }

            int.TryParse(arg.Trim(), out var result);
            return result;
        }

        /// <summary>
        /// 참, 거짓 여부로 파싱
        /// </summary>
        private static bool ParseBool(string arg)
        {
            if (string.IsNullOrWhiteSpace(arg))
            {
                return false;
            }

            // `bool.TryParse` accepts only "true" or "false" in any case, so an argument like "1"
            // gives false.
            bool.TryParse(arg.Trim(), out var result);
            return result;
        }
    }
}
