using QuaveTro.Infrastructure.Services;
using WelriVan.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;


namespace QuaveTro.TanChuangLanJie.WorkControl
{
	/// <summary>
	/// Lists top-level windows and, in ArrayCompare, checks them against the rules in
	/// TChungInterceptor to hide, close or end matching pop-ups.
	/// </summary>
	public class WindowFind
	{
		// The Windows API declaration for GetWindowThreadProcessId  
		[DllImport("user32.dll", SetLastError = true)]
		private static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);


		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		private const int SW_HIDE = 0;

		private const int WM_DESTROY = 0x0002;


		public const uint SHGFI_ICON = 0x000000100;     // get icon
		public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
		public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

		public struct SHFILEINFO
		{

			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string szDisplayName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		};

		[DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
		static extern IntPtr SHGetFileInfo(string pszPath,
							 uint dwFileAttributes,
							 ref SHFILEINFO psfi,
							 uint cbSizeFileInfo,
							 uint uFlags);

		public static class NativeMethods
		{

			[DllImport("user32.dll", SetLastError = true)]
			public static extern bool DestroyIcon(IntPtr hIcon);

		}

		private readonly struct LPRECT
		{
			public readonly int Left;
			public readonly int Top;
			public readonly int Right;
			public readonly int Bottom;
		}

		private delegate bool WndEnumProc(nint hWnd, int lParam);

		[DllImport("user32")]
		private static extern bool EnumWindows(WndEnumProc lpEnumFunc, int lParam);

		[DllImport("user32")]
		private static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32")]
		private static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32")]
		private static extern int GetWindowText(nint hWnd, StringBuilder lptrString, int nMaxCount);

		[DllImport("user32")]
		private static extern int GetClassName(nint hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32")]
		private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

		[DllImport("user32")]
		private static extern bool GetWindowRect(IntPtr hWnd, ref LPRECT rect);

		[DllImport("CoreDll.dll")]
		public static extern IntPtr OpenProcess(int fdwAccess, int fInherit, int IDProcess);

		[DllImport("CoreDll.dll")]
		public static extern bool TerminateProcess(IntPtr hProcess, int uExitCode);

		[DllImport("CoreDll.dll")]
		public static extern bool CloseHandle(IntPtr hObject);

		public const int PROCESS_ALL_ACCESS = 0x1f0fff;

		[DllImport("CoreDll.dll")]
		private static extern uint GetModuleFileName
		(
			IntPtr hModule,
			[Out] StringBuilder lpszFileName,
			int nSize
		);
		[DllImport("coreDll.dll", SetLastError = true)]
		private static extern IntPtr ExtractIconEx(string fileName, int index,
			ref IntPtr hIconLarge, ref IntPtr hIconSmall, uint nIcons);

		[DllImport("user32.dll", EntryPoint = "SendMessageA")]
		public static extern int SendMessage(IntPtr hwnd, uint wMsg, int wParam, int lParam);

		public const uint close = 18;


		public const int WM_CLOSE = 0x0010;

		public static int InterceptCountall = 0;

		/// <summary>
		/// Returns every top-level window reported by EnumWindows, filtered by match. Without a
		/// predicate, only visible windows are kept.
		/// </summary>
		public static IReadOnlyList<WindowInfo> FindAll(Predicate<WindowInfo>? match = null)
		{
			var windowList = new List<WindowInfo>();
			// The callback returns true so that enumeration continues over all windows.
			EnumWindows((hWnd, lparam) =>
			{
				var sbClass = new StringBuilder(512);
				GetClassName(hWnd, sbClass, sbClass.Capacity);
				var className = sbClass.ToString();

				var sbTitle = new StringBuilder(512);
				GetWindowText(hWnd, sbTitle, sbTitle.Capacity);
				// Titles are trimmed, so a title made only of spaces compares as empty.
				var title = sbTitle.ToString().Trim();

				var isVisible = IsWindowVisible(hWnd);

				LPRECT rect = default;
				GetWindowRect(hWnd, ref rect);
				// The rect holds edges, not a size, so width and height are differences. For
				// example, Left 100 and Right 700 give a width of 600.
				var bounds = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);


				windowList.Add(new WindowInfo(hWnd, className, title, isVisible, bounds));
				return true;
			}, 0);
			return windowList.FindAll(match ?? DefaultPredicate);
		}

		private static readonly Predicate<WindowInfo> DefaultPredicate = x => x.IsVisible;

		private const int MAX_PATH = 260;

		/// <summary>
		/// Fills appName with the process name and appIcon with the shell icon of the process file.
		/// Both start as empty and null, so a throw part-way leaves those values.
		/// </summary>
		public static void GetAppInfoFromWindow(IntPtr hWnd, out string appName, out Bitmap? appIcon)
		{


			appName = "";
			appIcon = null;


			// 获取窗口标题  
			var windowTitle = new StringBuilder(256);
			GetWindowText(hWnd, windowTitle, windowTitle.Capacity);

			// 获取窗口的进程ID  
			uint processId;
			GetWindowThreadProcessId(hWnd, out processId);

			// 获取进程的完整路径  
			Process process = Process.GetProcessById((int)processId);
			string processPath = process.MainModule.FileName;

			SHFILEINFO sfi = new SHFILEINFO();
			uint flags = SHGFI_ICON;

			// The full path is passed, so the icon is the program's own; FromHicon copies it and the
			// handle is then destroyed.
			SHGetFileInfo(processPath, 0, ref sfi, (uint)Marshal.SizeOf(sfi), flags);

			appIcon = System.Drawing.Bitmap.FromHicon(sfi.hIcon);
			NativeMethods.DestroyIcon(sfi.hIcon);

			// 获取应用程序的名字  
			appName = process.ProcessName;
		}


		/// <summary>
		/// Runs one matching pass. Rules are read in table order and windows in enumeration order.
		/// At most one window is handled per pass: the first window that a rule matches
		/// (IsRuleMatch) is hidden, closed or its process ended, and the rule's count and the day
		/// log are written.
		/// </summary>
		public static void ArrayCompare()
		{

			List<string> WinTitleArray = new List<string>();
			List<string> WinClassArray = new List<string>();
			var matchList = FindAll();
			//是否有全部符合的
			bool IsAgree = false;
			//先检查全部符合的

			string sqlLogin = "SELECT * FROM TChungInterceptor";
			DataTable dtLogin = SQLiteHelper.GetDataTable(sqlLogin);
			// GetDataTable gives null when the database cannot be read; the pass then does nothing.
			if (dtLogin == null) return;
			// One date string is used for the whole pass, so every log row written here is for the
			// same day.
			string dateToday = DateTime.Now.ToString("yyyy-MM-dd");

			foreach (DataRow rows in dtLogin.Rows)
			{

				try
				{
                    // Row columns used below: 0 ID, 1 title, 2 class, 3 size, 4 exe name, 5 block
                    // count, 9 status text.
                    for(var i =0;i< matchList.Count;i++)
					{          //真实程序的size=模拟器上的size
                        var item = matchList[i];
						if (IsRuleMatch(rows, item, mouseFindWindows.getGraphics()))//这个弹窗匹配成功
						{
							try
							{
                                //获取到进程的描述
                                string app    = GetChuangDescritions(item.Hwnd);

                                // The window is hidden first so it vanishes at once, then asked to
                                // close. If it is still visible after WM_CLOSE, its process is
                                // ended.
                                mouseFindWindows.ShowWindow(item.Hwnd, SW_HIDE);
                                SendMessage(item.Hwnd, WM_CLOSE, 0, 0);
                                if(IsWindowVisible(item.Hwnd))
                                {
                                    mouseFindWindows.killProcess(item.Hwnd);
                                }
                                //创建更新SQL语句
                                string updateSql = "UPDATE TChungInterceptor SET  InterceptNum = @InterceptNum WHERE ID = @ID";

								// The new count is the value read at the start of the pass plus
								// one, not an increment done in SQL.
								SQLiteParameter parameterGoalCoin = new SQLiteParameter("@InterceptNum", Convert.ToInt32(rows[5]) + 1);
								SQLiteParameter parameterIdcoin = new SQLiteParameter("@ID", Convert.ToInt32(rows[0]));
								//执行修改增加选择区域
								if (SQLiteHelper.ExecuteNonQuery(updateSql, parameterGoalCoin, parameterIdcoin) > 0) Console.WriteLine("拦截次数加1");
                                WriteLanJieLogs(Convert.ToInt32(rows[0]), dateToday, Convert.ToString(rows[1]), Convert.ToString(rows[2]), Convert.ToString(rows[4]), app);
                                IsAgree = true;
                                // This refreshes the UI list, so it shows the count just written.
                                changeCount();
								break;
							}
							catch (Exception ex) { Console.WriteLine("写入拦截列表或者拦截日志错误"); }


							// This is reached only after the inner catch. The pass still stops,
							// even though the write failed.
							IsAgree = true;
							break;//直接跳出循环
						}
					}
					// A throw for one rule is logged, and the loop moves on to the next rule.
					if (IsAgree) { break; }
				}
				catch (Exception ex)
				{//这里如果抛异常的话，在加载的时候会左侧模块会卡住;
                    LogerHelper.Error("QuaveTro.TanChuangLanJie.WorkControl.WindowFind+ArrayCompare" + ex, null);
				}

			}


		}

		/// <summary>
		/// Whether a TChungInterceptor row (columns 1 title, 2 class, 3 size, 9 status) matches a
		/// window. Only a rule whose column 9 is "取消拦截" acts. The size is scaled down by getGrap
		/// (mouseFindWindows.getGraphics) so it compares with stored sizes: 1500x900 at 1.5 gives
		/// "1000*600" (Math.Round on a double uses banker's rounding, so 2.5 becomes "2"). A window
		/// with no size compares as "*", and so does an empty title. The exact match on title, class
		/// and size is checked first; otherwise a rule with a single "*" column matches anything in
		/// that column.
		/// </summary>
		public static bool IsRuleMatch(DataRow rows, WindowInfo item, float getGrap)
		{
			string newWidthHeight = Math.Round((double)(item.Bounds.Width / getGrap)).ToString() + "*" + Math.Round((double)(item.Bounds.Height / getGrap)).ToString();
			if (newWidthHeight == "0*0") newWidthHeight = "*";
			string itemTitle = item.Title == "" ? "*" : item.Title;
			if (itemTitle == (string)rows[1] && item.ClassName == (string)rows[2] && newWidthHeight == Convert.ToString(rows[3]) && "取消拦截" == Convert.ToString(rows[9]))
				return true;
			else if ((string)rows[1] == "*")
				return item.ClassName == (string)rows[2] && newWidthHeight == (string)rows[3] && "取消拦截" == Convert.ToString(rows[9]);
			else if ((string)rows[2] == "*")
				return itemTitle == (string)rows[1] && newWidthHeight == (string)rows[3] && "取消拦截" == Convert.ToString(rows[9]);
			else if ((string)rows[3] == "*")
				return itemTitle == (string)rows[1] && item.ClassName == (string)rows[2] && "取消拦截" == Convert.ToString(rows[9]);
			return false;
		}

		/// <summary>
		/// 异步刷新次数
		/// </summary>
		private static void changeCount()
		{
			// Invoke blocks the calling thread until the UI thread has rebuilt the list. The list
			// is cleared first so SelectIntercept refills it without duplicates.
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				BlackApp.InterceptList.Clear();
				BlackApp.SelectIntercept();
			});
		}

		/// <summary>
		/// Sums InterceptNum over all rules and caches it in InterceptCountall. On error the
		/// partial sum so far is returned.
		/// </summary>
		public static int InterceptCount()
		{
			try
			{
				InterceptCountall = 0;
				string sqlLogin = "SELECT InterceptNum FROM TChungInterceptor";
				DataTable dtLogin = SQLiteHelper.GetDataTable(sqlLogin);
				foreach (DataRow rows in dtLogin.Rows)
				{
					InterceptCountall += (Convert.ToInt32(rows[0]));
				}
			}
			catch (Exception ex)
			{
				LogerHelper.Error("QuaveTro.TanChuangLanJie.WorkControl.WindowFind+InterceptCount" + ex, null);
			}
			return InterceptCountall;
		}

		public static int InterceptAll()
		{
			string sqlLogin = "SELECT * FROM TChungInterceptor";
			DataTable dtLogin = SQLiteHelper.GetDataTable(sqlLogin);
			foreach (DataRow rows in dtLogin.Rows)
			{
				int ID = Convert.ToInt32(rows[0]);

			}
			return InterceptCountall;
		}

		/// <summary>
		/// 数据库增加弹窗拦截
		/// </summary>
		/// <param name="_Title"></param>
		/// <param name="_ClassName"></param>
		/// <param name="_WidthHeight"></param>
		/// <param name="_AppName"></param>
		/// <param name="_IconPath"></param>
		/// <param name="_ExeName"></param>
		/// <returns></returns>
		public static bool addIntercept(string _Title, string _ClassName, string _WidthHeight, string _AppName, string _IconPath, string _ExeName)
		{
			// Stays false if the insert throws or changes no rows.
			bool addAgree = false;
			try
			{
				string insSql = "  INSERT INTO  TChungInterceptor (Title, ClassName,WidthHeight,AppName,InterceptNum,IsUserAdd,IconPath,App) VALUES (@Title, @ClassName,@WidthHeight,@AppName,@InterceptNum,@IsUserAdd,@IconPath,@App)";

				SQLiteParameter parameterTitle = new SQLiteParameter("@Title", _Title);
				SQLiteParameter parameterClass = new SQLiteParameter("@ClassName", _ClassName);
				SQLiteParameter parameterSize = new SQLiteParameter("@WidthHeight", _WidthHeight);
				SQLiteParameter parameterAppName = new SQLiteParameter("@AppName", _AppName);
				// A new rule starts with a count of 1 and is flagged as added by the user.
				SQLiteParameter parameterNum = new SQLiteParameter("@InterceptNum", 1);
				SQLiteParameter parameterAdd = new SQLiteParameter("@IsUserAdd", 1);//是否用户增加的规则
				SQLiteParameter parameterIcon = new SQLiteParameter("@IconPath", _IconPath);
				SQLiteParameter parameterExeName = new SQLiteParameter("@App", _ExeName);
				addAgree = SQLiteHelper.ExecuteNonQuery(insSql, parameterTitle, parameterClass, parameterSize, parameterAppName, parameterNum, parameterAdd, parameterIcon, parameterExeName) > 0;

				if (addAgree) Console.WriteLine("增加弹窗黑名单数据一条");
			}
			catch (Exception ex)
			{
				LogerHelper.Error("QuaveTro.TanChuangLanJie.WorkControl.WindowFind+InterceptCount" + ex, null);

			}
			return addAgree;
		}

		public static bool DeleteIntercept(int id)
		{
			string sql = "DELETE FROM  TChungInterceptor where ID=@ID";
			SQLiteParameter parameterDelID = new SQLiteParameter("@ID", id);
			// Returns false when no row has that ID.
			bool delAgree = SQLiteHelper.ExecuteNonQuery(sql, parameterDelID) > 0;

			return delAgree;
		}

        /// <summary>
        /// 弹窗拦截日志保存
        /// </summary>
        /// <param name="_ID"></param>
        /// <param name="_Title"></param>
        /// <param name="_ClassName"></param>
        /// <param name="_ExeName"></param>
        public static void WriteLanJieLogs(int _ID,string _dateToday, string _Title, string _ClassName, string _ExeName , string _AppName)
		{
			// Runs in the background, so the caller does not wait, and write failures do not reach
			// it. There is one log row per rule ID per day while isUp is "NO". Later blocks on
			// that day bump InterceptCount on that row.
			Task.Run(() =>
			{
				
				//判断数据日志是不是存在
				string sqlGetExit = "SELECT * FROM TanChuangAddlogs WHERE ID = @ID AND isUp = @isUp AND date =@date;";
				SQLiteParameter[] parameter = new SQLiteParameter[] {
			 new SQLiteParameter("@ID", _ID),
			 new SQLiteParameter("@isUp", "NO"),
			 new SQLiteParameter("@date", _dateToday)
					 };
				object obj = SQLiteHelper.ExecuteScalar(sqlGetExit, parameter);
				// ExecuteScalar gives the first column of the first matching row. Null means no
				// log exists yet for today.
				if (obj == null)
				{



					string insSql = "  INSERT INTO  TanChuangAddlogs (ID, Title,ClassName,ExeName,AppName,date) VALUES (@ID, @Title,@ClassName,@ExeName,@AppName,@date)";

					SQLiteParameter parameterID = new SQLiteParameter("@ID", _ID);
					SQLiteParameter parameterTitle = new SQLiteParameter("@Title", _Title);
					SQLiteParameter parameterClass = new SQLiteParameter("@ClassName", _ClassName);
					SQLiteParameter parameterExeName = new SQLiteParameter("@ExeName", _ExeName);
					SQLiteParameter parameterAppName = new SQLiteParameter("@AppName", _AppName);
					SQLiteParameter parameterdate = new SQLiteParameter("@date", _dateToday);
					bool addAgree = SQLiteHelper.ExecuteNonQuery(insSql, parameterID, parameterTitle, parameterClass, parameterExeName, parameterAppName, parameterdate) > 0;
					if (addAgree) Console.WriteLine("增加弹窗拦截日志数据一条");
				}
				else
				{


					string updatelogs = "UPDATE  TanChuangAddlogs SET  InterceptCount = InterceptCount+1 WHERE TanchuangId = @TanchuangId";
					// The first column of the existing row is used as the TanchuangId key.
					SQLiteParameter parameterCount = new SQLiteParameter("@TanchuangId", obj);

					//执行修改增加选择区域
					if (SQLiteHelper.ExecuteNonQuery(updatelogs, parameterCount) > 0) Console.WriteLine("修改拦截日志次数加1");

				}
			});


		}


        /// <summary>
        /// 获取新增弹窗拦截ID
        /// </summary>
        /// <returns></returns>
        public static int GetNewTanChuangId()
		{
			// Gives the highest rule ID, or 1 when the table is empty.
			string sql = "SELECT  MAX(ID) FROM  TChungInterceptor";
			// 执行查询并返回最大 id
			object maxId = SQLiteHelper.ExecuteScalar(sql);
			if (maxId != null && maxId != DBNull.Value)
			{
				int newTanChuangId = Convert.ToInt32(maxId);
				Console.WriteLine("Max id in the table: " + newTanChuangId);
				return newTanChuangId;
			}
			else
			{
				Console.WriteLine("No records found in the table.");
				return 1;
			}

		}

		/// <summary>
		/// 获取窗口描述
		/// </summary>
		/// <param name="intPtr">句柄</param>
		/// <returns></returns>
		static public String GetChuangDescritions(IntPtr intPtr)
		{
			// 目标窗口的句柄  
			var targetWindowHandle = intPtr;
			
			WindowFind.GetWindowThreadProcessId(targetWindowHandle, out uint getProcessId1);
			

			// A process ID of 0 means the window handle could not be resolved.
			if (getProcessId1 == 0) return "未知app";

			// 获取目标进程的 Process 对象  
			try
			{			
				Process targetProcess = Process.GetProcessById((int)getProcessId1);
				
				// 访问目标进程的某些属性  
				// 例如，打印进程的可执行文件路径  
				string processPath = targetProcess.MainModule.FileName;

                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(processPath);
				// Access specific version-related information
				return versionInfo.FileDescription;
			}
			catch (Exception ex)
			{
				Console.WriteLine("窗口句柄获取对应，可执行文件描述错误 {0}", ex.Message);
				return "未知app";
			}

		}

	}

}
