using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuaveTro.Infrastructure.Services
{
    //负责管理数据文件访问的 工具类（目前只实现了数据到机器码）
    public class GetMD5
    {
        /// <summary>
        /// DES 加密
        /// </summary>
        /// <param name="strSource">待加密字符串</param>
        /// <returns></returns>
        public static string Md5Encrypt(string strSource)
        {
            //待加密的明文
            byte[] _strSource = Encoding.Default.GetBytes(strSource);
            //密钥，必须是8个字符
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            //向量，必须是8个字符
            byte[] _key = { 8, 7, 6, 5, 4, 3, 2, 1 };

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            //转换矩阵处理对象
            des.Key = key;
            des.IV = _key;
            //加密转换原始流
            ICryptoTransform ct = des.CreateEncryptor();
            //转换流(缓冲区)
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
            //填充的到缓冲区
            cs.Write(_strSource, 0, _strSource.Length);
            //刷新缓冲区
            cs.FlushFinalBlock();
            //转成字符串
            string Md5 = Convert.ToBase64String(ms.ToArray());
            return Md5;
        }

        /// <summary>
        /// DES-解密
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public static string Md5Decrypt(string Source)
        {

            byte[] _strSource = Convert.FromBase64String(Source);
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 }; //8个字符
            byte[] _key = { 8, 7, 6, 5, 4, 3, 2, 1 };

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Key = key;
            des.IV = _key;
            MemoryStream ms = new MemoryStream(_strSource, 0, _strSource.Length);
            ICryptoTransform ct = des.CreateDecryptor();
            CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs, Encoding.Default);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// 使用 md5 加密
        /// </summary>
        /// <param name="input">你要加密的字符串</param>
        /// <returns></returns>
        public static string GetMd5(string input)
        {
            MD5 md5Hash = MD5.Create();
            //声明一个无符号的字节数组，用来存放加密后的字节
            byte[] bytes = Encoding.ASCII.GetBytes(input);
            //这个方法返回的哈希值，里面的byte数组储存的就是MD5加密后的结果
            byte[] hashBytes = md5Hash.ComputeHash(bytes);

            //转成字符，加密那部分的代码实现
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
