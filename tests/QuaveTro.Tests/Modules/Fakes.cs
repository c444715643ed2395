using System;
using System.Collections.Generic;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace QuaveTro.Tests.Modules
{
    internal sealed class FakeRegionManager : IRegionManager
    {
        private readonly List<string> _navigated = new List<string>();
        public List<string> Navigated { get { lock (_navigated) return new List<string>(_navigated); } }
        public IRegionCollection Regions => null;
        public void RegisterViewWithRegion(string regionName, Type viewType) { }
        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, null);
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            Xunit.Assert.Equal("ContentRegion", regionName);
            lock (_navigated) _navigated.Add(source);
        }
    }

    /// <summary>Hands each ShowDialog to the test, which plays the dialog (its view model and the user).</summary>
    internal sealed class FakeDialogService : IDialogService
    {
        public List<string> Shown { get; } = new List<string>();
        public Action<string, IDialogParameters, Action<IDialogResult>> Dialog { get; set; }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            Shown.Add(name);
            Dialog?.Invoke(name, parameters, callback);
        }
    }
}
