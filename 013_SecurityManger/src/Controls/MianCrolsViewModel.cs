using OxyPlot;
using OxyPlot.Series;
using System.ComponentModel;

namespace SecurityManger.Controls
{
    /// <summary>
    /// The home page's figures: risks found, guards on (of three) and the virus-database text;
    /// Model is a pie of the guards on and off.
    /// </summary>
    public class MianCrolsViewModel : INotifyPropertyChanged
    {
        private PlotModel _model;
        public int RiskCount { get; private set; }
        public int GuardCount { get; private set; }
        public string UpdateText { get; private set; }

        public PlotModel Model
        {
            get => _model;
            set
            {
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }

        public void UpdateRiskCount(int riskCount, int guardCount, string updateText)
        {
            RiskCount = riskCount;
            GuardCount = guardCount;
            UpdateText = updateText;
            OnPropertyChanged(nameof(RiskCount));
            OnPropertyChanged(nameof(GuardCount));
            OnPropertyChanged(nameof(UpdateText));
        }

        public PlotModel CreatePlotModel()
        {
            var pie = new PieSeries();
            pie.Slices.Add(new PieSlice("已开启防护", GuardCount));
            pie.Slices.Add(new PieSlice("未开启防护", 3 - GuardCount));
            var model = new PlotModel { Title = "系统防护" };
            model.Series.Add(pie);
            return model;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
