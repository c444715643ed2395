namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 键盘操作消息
    /// </summary>
    public class KeyMsg
    {
        /// <summary>
        /// 键盘按键编码
        /// </summary>
        public int keyNumber { get; set; }

        /// <summary>
        /// 按键编码
        /// </summary>
        public string keyCode { get; set; }
    }
}
