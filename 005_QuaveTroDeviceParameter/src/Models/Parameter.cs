/*
 * Holds the device details for the parameter page as strings, one property per value. Each setter
 * raises PropertyChanged with that property's name so WPF bindings refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuaveTro.DeviceParameter.Models
{
public class Parameter : INotifyPropertyChanged
{
    private string _xiTong;
    private string _weiShu;
    private string _yingPan;
    private string _tv;
    /// <summary>
    /// QuaveTro and CPuHz are never set by the view model, so they stay null.
    /// </summary>
    private string _quaveTro;
    private string _cPu;
    private string _cPuHz;
    private string _neiCun;
    private string _Verson;
    private string _office;
    private string _Wps;
    private string _activeMac;
    /// <summary>
    /// Every assignment raises PropertyChanged, even when the new value equals the old one.
    /// </summary>
    public string XiTong
    {
        get { return _xiTong; }
        set { _xiTong = value; OnPropertyChanged(nameof(XiTong)); }
    }
    public string WeiShu
    {
        get { return _weiShu; }
        set { _weiShu = value; OnPropertyChanged(nameof(WeiShu)); }
    }
    public string YingPan
    {
        get { return _yingPan; }
        set { _yingPan = value; OnPropertyChanged(nameof(YingPan)); }
    }
    public string Tv
    {
        get { return _tv; }
        set { _tv = value; OnPropertyChanged(nameof(Tv)); }
    }
    public string QuaveTro
    {
        get { return _quaveTro; }
        set { _quaveTro = value; OnPropertyChanged(nameof(QuaveTro)); }
    }
    public string CPu
    {
        get { return _cPu; }
        set { _cPu = value; OnPropertyChanged(nameof(CPu)); }
    }
    public string CPuHz
    {
        get { return _cPuHz; }
        set { _cPuHz = value; OnPropertyChanged(nameof(CPuHz)); }
    }
    public string NeiCun
    {
        get { return _neiCun; }
        set { _neiCun = value; OnPropertyChanged(nameof(NeiCun)); }
    }
    public string Verson
    {
        get { return _Verson; }
        set { _Verson = value; OnPropertyChanged(nameof(Verson)); }
    }
    public string office
    {
        get { return _office; }
        set { _office = value; OnPropertyChanged(nameof(office)); }
    }
    public string Wps
    {
        get { return _Wps; }
        set { _Wps = value; OnPropertyChanged(nameof(Wps)); }
    }
    public string ActiveMac
    {
        get { return _activeMac; }
        set { _activeMac = value; OnPropertyChanged(nameof(ActiveMac)); }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Every setter passes its own name explicitly, so the CallerMemberName default is not relied
    /// on here.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyname = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
    }
}
}
