/*
 * Runs the scanning screen. The constructor starts DoScan on a thread-pool thread and starts two
 * timers. The 10 ms timer calls Scaning, which copies the current path, size and a moving angle
 * from the shared ClearRecycle instance into FilesParamenter on the UI thread. DoScan counts and
 * classifies, then sets Globaldata.isInitScanFile. The 2-second DispatcherTimer polls that flag
 * and navigates to the cleanup view once it is true.
 */
using QuaveTro.CPanSouShen.Models;
using QuaveTro.CPanSouShen.WorkControl;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace QuaveTro.CPanSouShen.ViewModels
{
    public class ScanningViewModel : BindableBase, INavigationAware
    {
        FilesParamenter _filesParamenter = new FilesParamenter();
        DispatcherTimer _timer;
        IRegionManager _regionManager;
        ClearRecycle _clearRecycle = new ClearRecycle();
        Shell32.Folder folder;

        int nowTime = 1;

        /// <summary>
        /// Creates the COM object registered under this CLSID and casts it to the Shell interface
        /// declared in Shell32.cs.
        /// </summary>
        Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));

        GetFilepath getFilepath = new GetFilepath();

        List<FilePath> filePaths = new List<FilePath>();

      
        public ScanningViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            _filesParamenter.Name = "正在扫描";
            _filesParamenter.Unit = "0";
            _filesParamenter.Type = 0;

           folder = shell.NameSpace(10); ;
            filePaths = getFilepath.GetFilespath();
            //扫描任务
            System.Threading.ThreadPool.QueueUserWorkItem(DoScan);

            //定时器计时任务
            timer.Elapsed += new ElapsedEventHandler(Scaning);//触发触发Elapsed事件
            // timer is a field, and field initializers run before the constructor body, so it
            // already exists here even though it is declared further down.
            timer.AutoReset = true;//设置计时器是否重复事件(true 重复|false 仅一次)
            timer.Enabled = true;//设置计时器开始计时

            timer.Start(); 

            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 2);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }
        public FilesParamenter FilesParamenter
        {
            get { return _filesParamenter; }
            set { SetProperty(ref _filesParamenter, value); }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread every two seconds. It navigates only while the Scanning view
            // is still the active view, so ticks after leaving that view do nothing.
            if (Globaldata.isInitScanFile)
            {   //扫描完成，跳转到清理
                Console.WriteLine("还在扫描运行中");
                var view = _regionManager.Regions["ContentRegion"].ActiveViews.FirstOrDefault();
                if (view != null)
                {
                    if (view.GetType() == typeof(Views.Scanning))
                    {
                        _regionManager.RequestNavigate("ContentRegion", "QingLi");
                    }
                }
            }
        }

        public DelegateCommand<string> NavigateCommand { get; private set; }


        //导航辅助内容
        private void Navigate(string navigatePath)
        {
            if (navigatePath != null)
                _regionManager.RequestNavigate("ContentRegion", navigatePath);
        }
       
        /// <summary>
        /// Starting value of the angle written to Type. Scaning adds GetCycle on each tick, wraps
        /// to 0 once the value passes 360, and pins it at 360 after end is set. For example, 356
        /// plus 5 gives 361, which resets to 0.
        /// </summary>
        int first = 356;

        #region TimerRun
        private void Scaning(Object source, ElapsedEventArgs e)
        {
            //UI线程改变文件名及文件大小
            //更新界面VMODEL,使用带Dispatcher参数或者Application.Current.Dispatcher参数的Invoke方法
            Application.Current.Dispatcher.Invoke(() =>
            {
                // System.Timers.Timer fires on pool threads, so this body is sent to the UI thread
                // with Invoke, which blocks the timer thread until it has run. Paths longer than
                // 45 characters are cut to their first 45.
                if (_clearRecycle.GetRecyclePathName().Length > 45)
                    _filesParamenter.Name = _clearRecycle.GetRecyclePathName().Substring(0,45);
                else _filesParamenter.Name = _clearRecycle.GetRecyclePathName();
                // The size is divided by 1048576 to get megabytes, so 1536 is shown as 1.50G and
                // 800 as 800MB.
                var result = Convert.ToDouble((_clearRecycle.GetRecycleBinSize() / 1048576));
                _filesParamenter.Unit = result >= 1024.00 ? (result / 1024.00).ToString("F2")+ "G" : result.ToString("F0")+"MB";
                first += _clearRecycle.GetCycle();
                if (first > 360)
                {
                    first = 0;
                }
                if (end)
                {
                    first = 360;
                }
                _filesParamenter.Type = first;
            }
            );

        }

        bool end = false;
        public void DoScan(object o)
        {
            // The flag is cleared first so that Timer_Tick cannot navigate while this scan runs.
            // It is set again only after classification finishes.
            Globaldata.isInitScanFile = false;

            ClearRecycle.RecycleBinSize = 0;
            _clearRecycle.TongJi();
            _clearRecycle.WriteLineRecycleBin(folder);
            _clearRecycle.TongJiMoveFiles();
            // Setting end makes the following ticks show 360. The 150 ms pause gives the 10 ms
            // timer time to display that value before the timer is stopped.
            end = true;
            Thread.Sleep(150);
            timer.Enabled = false;
            timer.Stop();
            _clearRecycle.TypeClassify();
            _clearRecycle.MoveTypeClassify();
            Globaldata.isInitScanFile = true;
        }
        #endregion

        System.Timers.Timer timer = new System.Timers.Timer(10);//实例化Timer类，设置间隔时间为10毫秒；

        public void OnNavigatedTo(NavigationContext navigationContext)
        {


        }


  

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false makes Prism build a new view model for each navigation here, so each
            // visit runs a fresh scan.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _timer.Stop();
            Thread.Sleep(500);
        }
    }
}
