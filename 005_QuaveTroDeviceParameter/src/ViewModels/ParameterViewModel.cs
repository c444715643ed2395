/*
 * Backs the parameter page. The constructor fills the Parameter model with placeholder text, then
 * queues one background pass on the thread pool. That pass calls the ComputerInfo collectors and
 * two local resolvers in sequence. The collected strings are applied together in one call on the
 * WPF dispatcher thread when a dispatcher exists. Navigation hooks keep the same instance alive
 * and refresh only ActiveMac on each visit.
 */
using QuaveTro.DeviceParameter.Models;
using QuaveTro.Infrastructure.Helpers;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure.Utils;
using WelriVan.Infrastructure.Utils;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows;
using System.Threading;

namespace QuaveTro.DeviceParameter.ViewModels
{
    public class ParameterViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Created once and then updated property by property; the model's own change notifications
        /// drive the bindings, so ComputerParameter itself is not replaced during loading.
        /// </summary>
        private Parameter _computerParameter = new Parameter();
        private string _androidVersion = "参数获取中";

        public Parameter ComputerParameter
        {
            get => _computerParameter;
            set => SetProperty(ref _computerParameter, value);
        }
        public string AndroidVersion
        {
            get => _androidVersion;
            set => SetProperty(ref _androidVersion, value);
        }

        public ParameterViewModel()
        {
            SetLoadingState();
            // Work is queued only after the placeholders are set, so the slow WMI and registry
            // queries do not block construction; the worker's results later overwrite the
            // placeholders.
            ThreadPool.QueueUserWorkItem(_ => LoadDeviceParameters());
        }

        private void SetLoadingState()
        {
            _computerParameter.XiTong = ComputerInfo.UnavailableText;
            _computerParameter.WeiShu = ComputerInfo.UnavailableText;
            _computerParameter.CPu = ComputerInfo.UnavailableText;
            _computerParameter.YingPan = ComputerInfo.UnavailableText;
            _computerParameter.NeiCun = ComputerInfo.UnavailableText;
            _computerParameter.Verson = ComputerInfo.UnavailableText;
            _computerParameter.office = ComputerInfo.UnavailableText;
            _computerParameter.Wps = ComputerInfo.UnavailableText;
            _computerParameter.Tv = ComputerInfo.UnavailableText;
            _computerParameter.ActiveMac = ComputerInfo.UnavailableText;
            // Written to the field, skipping SetProperty, because this runs in the constructor
            // before any binding exists.
            _androidVersion = ComputerInfo.UnavailableText;
        }

        private void LoadDeviceParameters()
        {
            var operatingSystemName = ComputerInfo.GetOperatingSystemName();
            var operatingSystemArchitecture = ComputerInfo.GetOperatingSystemArchitecture();
            var processorName = ComputerInfo.GetProcessorName();
            var diskCapacity = ComputerInfo.GetDiskCapacity();
            var memoryCapacity = ComputerInfo.GetMemoryCapacity();
            var appVersion = ResolveAppVersion();
            var officeVersion = ComputerInfo.GetOfficeVersion();
            var wpsVersion = ComputerInfo.GetWpsVersion();
            var screenInfo = ComputerInfo.GetScreenInfo();
            var androidVersion = ComputerInfo.GetAndroidVersion();
            var activeMac = ResolveActiveMac();

            // With no WPF application (Application.Current is null), the values are applied
            // directly on the worker thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                ApplyDeviceParameters(
                    operatingSystemName,
                    operatingSystemArchitecture,
                    processorName,
                    diskCapacity,
                    memoryCapacity,
                    appVersion,
                    officeVersion,
                    wpsVersion,
                    screenInfo,
                    androidVersion,
                    activeMac);
                return;
            }

            // Invoke waits until the UI thread has applied the values, so the worker item ends
            // only after the model is updated.
            dispatcher.Invoke(() => ApplyDeviceParameters(
                operatingSystemName,
                operatingSystemArchitecture,
                processorName,
                diskCapacity,
                memoryCapacity,
                appVersion,
                officeVersion,
                wpsVersion,
                screenInfo,
                androidVersion,
                activeMac));
        }

        private static string ResolveAppVersion()
        {
            var version = VersionHelper.GetVersion(VersionDisplayLevel.DataValue);
            return string.IsNullOrWhiteSpace(version) ? ComputerInfo.UnavailableText : version.Trim();
        }

        private static string ResolveActiveMac()
        {
            var mac = IsLive.mac1;
            return string.IsNullOrWhiteSpace(mac) ? ComputerInfo.UnavailableText : mac.Trim();
        }

        private void ApplyDeviceParameters(
            string operatingSystemName,
            string operatingSystemArchitecture,
            string processorName,
            string diskCapacity,
            string memoryCapacity,
            string appVersion,
            string officeVersion,
            string wpsVersion,
            string screenInfo,
            string androidVersion,
            string activeMac)
        {
            _computerParameter.XiTong = operatingSystemName;
            _computerParameter.WeiShu = operatingSystemArchitecture;
            _computerParameter.CPu = processorName;
            _computerParameter.YingPan = diskCapacity;
            _computerParameter.NeiCun = memoryCapacity;
            _computerParameter.Verson = appVersion;
            _computerParameter.office = officeVersion;
            _computerParameter.Wps = wpsVersion;
            _computerParameter.Tv = screenInfo;
            _computerParameter.ActiveMac = activeMac;
            AndroidVersion = androidVersion;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // ActiveMac is resolved again on every navigation to the page, while the other values
            // are collected once per instance.
            _computerParameter.ActiveMac = ResolveActiveMac();
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance on later navigations, so the constructor's
        /// background collection is not repeated.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            navigationContext.Parameters.Add("new", string.Empty);
        }
    }
}
