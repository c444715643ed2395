using System.Collections.ObjectModel;
using System.Data;
using QuaveTro.Infrastructure.Services;

namespace QuaveTro.TanChuangLanJie.WorkControl
{
    /// <summary>
    /// 弹窗拦截规则列表（TChungInterceptor 的行），供界面绑定；WindowFind 拦截后清空并重新载入
    /// </summary>
    public static class BlackApp
    {
        public static ObservableCollection<DataRowView> InterceptList { get; } = new ObservableCollection<DataRowView>();

        /// <summary>
        /// 把 TChungInterceptor 的全部规则追加到 InterceptList
        /// </summary>
        public static void SelectIntercept()
        {
            DataTable rules = SQLiteHelper.GetDataTable("SELECT * FROM TChungInterceptor");
            if (rules == null) return;
            foreach (DataRowView rule in rules.DefaultView) InterceptList.Add(rule);
        }
    }
}
