/*
 * Backs the UPanDetect dialog. Its constructor runs a native scan through KillVirusDll and writes
 * each result line to the console, and its two commands close the dialog. The native calls run in
 * order: InitDebug with a console callback, then LoadSignatures, then SetScanPath, then
 * GetNextScanInfo repeatedly until the end marker. Confirming also publishes IsUPanVirusKill with
 * true, and UPanVirusKillViewModel answers that by moving to the scanning page.
 */
using QuaveTro.Infrastructure.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Runtime.InteropServices;

namespace QuaveTro.BingDuChaSha.ViewModels;

public class UPanDetectViewModel : BindableBase, IDialogAware
{
    [DllImport("KillVirusDll.dll")]
    private static extern int Hello();
    [DllImport("KillVirusDll")]
    private static extern bool InitDebug(CallbackDebug callback);
    [DllImport("KillVirusDll")]
    private static extern Boolean Init();
    [DllImport("KillVirusDll")]
    private static extern void LoadSignatures();
    [DllImport("KillVirusDll")]
    private static extern Boolean SetScanPath(string ScanPath);
    [DllImport("KillVirusDll")]
    private static extern IntPtr GetNextScanInfo();
    public delegate void CallbackDebug(string Message);
    /// <summary>
    /// Kept in a static field so the delegate stays reachable for as long as native code may call
    /// back through it. It must be assigned before EngineReady passes it to InitDebug.
    /// </summary>
    public static CallbackDebug callback;
    private static string _debugLogFuntion;
    private static void CallBackFunction(string Message)
    {
        Console.WriteLine(Message);
    }
    private readonly IDialogService _dialogService;
    private string scanOneResult;
    private string ScanInfoStr = " ".PadLeft(300, ' ');
    private int Size = 300;

    public DelegateCommand ConfirmCommand { get; }
    public DelegateCommand CancelCommand { get; }

    private IEventAggregator _ea;
    public UPanDetectViewModel(IDialogService dialogService, IEventAggregator ea)
    {
        _dialogService = dialogService;
        _ea = ea;

        Console.WriteLine("OK");
        callback = CallBackFunction;
        if (EngineReady())
        {
            LoadSignatures();
            SetScanPath(@"D:\新建文件夹\WeChat Files\wxid_sampleuser01\FileStorage\File\2023-04");
            IntPtr info = GetNextScanInfo();
            // PtrToStringAnsi reads a null-terminated ANSI string and gives null for a zero
            // pointer, which the loop condition also treats as the end.
            var ret = Marshal.PtrToStringAnsi(info);
            // The engine signals the end of results with a string starting with '?' (or returns
            // nothing).
            while (!string.IsNullOrEmpty(ret) && ret[0] != '?')
            {
                Console.WriteLine(ret);
                info = GetNextScanInfo();
                ret = Marshal.PtrToStringAnsi(info);
            }
        }
        ConfirmCommand = new DelegateCommand(OnConfirm);
        CancelCommand = new DelegateCommand(OnCancel);
    }
    /// <summary>False when KillVirusDll.dll is not deployed: the dialog then opens without the engine's run.</summary>
    private static bool EngineReady()
    {
        // Also false when InitDebug itself reports failure. Only a missing library is caught; any
        // other exception from the call propagates out of the constructor.
        try { return InitDebug(callback); }
        catch (DllNotFoundException) { return false; }
    }
    private void OnConfirm()
    {
        var res = ButtonResult.OK;
        var val = new DialogParameters();

        RequestClose?.Invoke(new DialogResult(res, val));
        // Raised after the close request, so the dialog is dismissed before the scanning page is
        // shown.
        _ea.GetEvent<IsUPanVirusKill>().Publish(true);
    }
    private void OnCancel()
    {
        var res = ButtonResult.Cancel;
        var val = new DialogParameters();
        RequestClose?.Invoke(new DialogResult(res, val));
    }
    public string Title => "  ";

    public event Action<IDialogResult> RequestClose;

    public bool CanCloseDialog() => true;


    public void OnDialogClosed()
    {

    }

    public void OnDialogOpened(IDialogParameters parameters)
    {

    }
}
