using System;
using QuaveTro.PopupBlocker.Domain.Models;

namespace QuaveTro.PopupBlocker.Domain.Interfaces
{
    /// <summary>Lets the user point at a window and click it; the callbacks run on the UI thread.</summary>
    public interface ISmartCaptureService
    {
        bool IsCapturing { get; }

        void StartCapture(Action<WindowInfo> onCaptured, Action onCancelled);
    }
}
