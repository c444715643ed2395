using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace QuaveTro.Infrastructure.Services
{
    /// <summary>
    /// 钩子实现类Hook，通过全局键盘钩子拦截系统功能键
    /// </summary>
    public class Hook
    {
        [DllImport("user32.dll")]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        //卸载钩子
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        //继续往下传递消息
        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(
         int idHook, //Hook type
            int nCode, //Hook code
            int wParam,//WPARAM argument
            IntPtr lParam //LPARAM argument
         );
        //获取当前线程ID
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string name);

        /// <summary>
        /// 全局钩子
        /// </summary>
        private static int hHook = 0;
        public const int WH_KEYBOARD_LL = 13;
        //键盘处理
        private HookProc KeyBoardHookProcedure;
        /// <summary>
        /// 安装钩子
        /// </summary>
        public void Hook_Start()//全局钩子只需要启动一次
        {
            if (hHook == 0)
            {
                KeyBoardHookProcedure = new HookProc(KeyBoardHookProc);
                //WH_KEYBOARD_LL 键盘  WH_MOUSE_LL 鼠标
                hHook = SetWindowsHookEx(WH_KEYBOARD_LL, KeyBoardHookProcedure, GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
                if (hHook == 0)
                {
                    Hook_Clear();
                    throw new Exception();
                }
            }
        }
        public static int KeyBoardHookProc(int nCode, int wParam, IntPtr lParam)
        {
            if (nCode >= 0)//代码说明
            {
                KeyBoardHookStruct KeyBoardHookStructure = (KeyBoardHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyBoardHookStruct));
                //判断被按下的是否为需要屏蔽的按键，如果是则不传递消息，直接返回1
                /*键盘虚拟代码如下：
                VK_TAB           9 键盘上的Tab键
                VK_CLEAR         12 键盘上的Clear键
                VK_RETURN        13 键盘上的Enter键
                VK_SHIFT         16 键盘上的Shift键
                VK_CONTROL         17 键盘上的Ctrl键
                VK_MENU         18 键盘上的Alt键
                VK_PAUSE         19 键盘上的Pause Break键
                VK_CAPITAL         20 键盘上的Cap Lock键
                VK_ESCAPE         27 键盘上的Esc键
                VK_SPACE         32 键盘上的空格键
                VK_PRIOR         33 键盘上的Page Up键
                VK_NEXT             34 键盘上的Page Down键
                VK_END             35 键盘上的End键
                VK_HOME             36 键盘上的Home键
                VK_LEFT             37 键盘上的向左方向键
                VK_UP             38 键盘上的向上方向键
                VK_RIGHT         39 键盘上的向右方向键
                VK_DOWN         40 键盘上的向下方向键
                VK_SELECT         41 键盘上的Select键
                VK_EXECUTE         43 键盘上的Execute键
                VK_SNAPSHOT         44 键盘上的Print Screen键
                VK_INSERT         45 键盘上的Ins键
                VK_DELETE         46 键盘上的Del键
                VK_HELP             47 键盘上的Help键
                VK_LWIN             91 键盘上的左Windows键
                VK_RWIN             92 键盘上的右Windows键
                VK_APPS             93 键盘上的Applications键
                VK_NUMPAD0         96 小键盘上的0键
                VK_NUMPAD1         97 小键盘上的1键
                VK_NUMPAD2         98 小键盘上的2键
                VK_NUMPAD3         99 小键盘上的3键
                VK_NUMPAD4         100 小键盘上的4键
                VK_NUMPAD5         101 小键盘上的5键
                VK_NUMPAD6         102 小键盘上的6键
                VK_NUMPAD7         103 小键盘上的7键
                VK_NUMPAD8         104 小键盘上的8键
                VK_NUMPAD9         105 小键盘上的9键
                VK_MULTIPLY         106 小键盘上的乘号键
                VK_ADD             107 小键盘上的加号键
                VK_SEPARATOR     108 小键盘上的Separator键
                VK_SUBTRACT        109 小键盘上的减号键
                VK_DECIMAL         110 小键盘上的小数点键
                VK_DIVIDE         111 小键盘上的除号键
                VK_F1             112 键盘上的F1键
                VK_F2             113 键盘上的F2键
                VK_F3             114 键盘上的F3键
                VK_F4             115 键盘上的F4键
                VK_F5             116 键盘上的F5键
                VK_F6             117 键盘上的F6键
                VK_F7             118 键盘上的F7键
                VK_F8             119 键盘上的F8键
                VK_F9             120 键盘上的F9键
                VK_F10             121 键盘上的F10键
                VK_F11             122 键盘上的F11键
                VK_F12             123 键盘上的F12键
                VK_NUMLOCK         144 键盘上的Num Lock键
                VK_SCROLL         145 键盘上的Scroll Lock键
                VK_LSHIFT         160 键盘上的左Shift键
                VK_RSHIFT         161 键盘上的右Shift键
                VK_LCONTROL         162 键盘上的左Ctrl键
                VK_RCONTROL         163 键盘上的右Ctrl键
                VK_LMENU         164 键盘上的左Alt键
                VK_RMENU         165 键盘上的右Alt键
                VK_BROWSER_BACK     166 Windows 2000/XP: Browser Back key
                VK_BROWSER_FORWARD         167 Windows 2000/XP: Browser Forward key
                VK_BROWSER_REFRESH         168 Windows 2000/XP: Browser Refresh key
                VK_BROWSER_STOP             169 Windows 2000/XP: Browser Stop key
                VK_BROWSER_SEARCH         170 Windows 2000/XP: Browser Search key
                VK_BROWSER_FAVORITES     171 Windows 2000/XP: Browser Favorites key
                VK_BROWSER_HOME             172 Windows 2000/XP: Browser Start and Home key
                VK_VOLUME_MUTE             173 Windows 2000/XP: Volume Mute key
                VK_VOLUME_DOWN             174 Windows 2000/XP: Volume Down key
                VK_VOLUME_UP             175 Windows 2000/XP: Volume Up key
                VK_MEDIA_NEXT_TRACK     176 Windows 2000/XP: Next Track key
                VK_MEDIA_PREV_TRACK         177 Windows 2000/XP: Previous Track key
                VK_MEDIA_STOP             178 Windows 2000/XP: Stop Media key
                VK_MEDIA_PLAY_PAUSE     179 Windows 2000/XP: Play/Pause Media key
                VK_LAUNCH_MAIL             180 Windows 2000/XP: Start Mail key
                VK_LAUNCH_MEDIA_SELECT     181 Windows 2000/XP: Select Media key
                VK_LAUNCH_APP1             182 Windows 2000/XP: Start Application 1 key
                VK_LAUNCH_APP2             183 Windows 2000/XP: Start Application 2 key
                */
                switch (KeyBoardHookStructure.vkCode)
                {
                    case 9://tab                         
                    case 10:
                    case 17://ctrl
                    case 18://alt
                    case 27://Esc
                    case 46://del
                    case 91://win
                    case 92://win
                    case 93://apps                         
                    case 110:
                    case 115:
                    case 162://ctrl                        
                    case 164://alt
                    case 241:
                        return 1;
                }
            }
            return CallNextHookEx(hHook, nCode, wParam, lParam);
        }// end of the function
        //卸载钩子
        public void Hook_Clear()
        {
            bool flag = true;
            if (hHook != 0)
            {
                flag = UnhookWindowsHookEx(hHook);
                hHook = 0;
            }
            if (!flag)
                throw new Exception("UnhookWindowsHookEx failed.");
        }

        public delegate int HookProc(int nCode, int wParam, IntPtr lParam);

        //键盘结构
        [StructLayout(LayoutKind.Sequential)]
        public class KeyBoardHookStruct
        {
            public int vkCode;        //定一个虚拟键码。该代码必须有一个价值的范围1至254
            public int scanCode;      // 指定的硬件扫描码的关键
            public int flags;          // 键标志
            public int time;          // 指定的时间戳记的这个讯息
            public int dwExtraInfo;    // 指定额外信息相关的信息
        }
    }
}
