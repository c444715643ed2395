using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WelriVan.Infrastructure.Services
{
    public class ComputerMessage
    {
        public static string GetCID()
        {
            // 构建CMD命令
            string cmd = "wmic cpu get processorid";
            //调用ExecuteCMD方法执行构建好的cmd命令，结果由参数output接收，交给语句块output继续处理，返回cid的值
            string cid = ExecuteCMD(cmd, output =>
            {
                // 截取有用的信息
                string result = GetTextAfterSpecialText(output, "ProcessorId");
                return result;
            });
            return cid;
        }
        public static string GetBID()
        {
            // 构建CMD命令
            string cmd = "wmic bios get serialnumber";

            string bid = ExecuteCMD(cmd, output =>
            {
                // 截取有用的信息
                string result = GetTextAfterSpecialText(output, "SerialNumber");
                return result;
            });
            return bid;
        }
        /// <summary>
        /// 截取指定子字符
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="specialText"></param>
        /// <returns></returns>
        private static string GetTextAfterSpecialText(string fullText, string specialText)
        {
            // 检查输入参数是否有效
            if (string.IsNullOrWhiteSpace(fullText) || string.IsNullOrWhiteSpace(specialText))
            {
                return null;
            }

            string resultText = null; // 用于存储截取后的文本
            // 查找特殊文字在整个文本中的位置
            int lastIndex = fullText.LastIndexOf(specialText);
            if (lastIndex > 0)
            {
                // 截取特殊文字之后的文本
                resultText = fullText.Substring(lastIndex + specialText.Length).Trim();
            }
            return resultText; // 返回截取后的文本
        }
        //执行CMD命令
        private static string ExecuteCMD(string cmd, Func<string, string> filterFunc)
        {
            //声明Process类对象
            Process process = new Process();
            //获取或设置要启动的应用程序或文档
            process.StartInfo.FileName = "cmd.exe";
            //获取或设置一个值，该值指示是否使用操作系统 shell 启动进程
            process.StartInfo.UseShellExecute = false;
            //重定向：进程从中读取的一个值。（获取父进程检查子进程有没有正确执行）
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            //开始 (启动) 进程资源（即执行cmd的进程）。
            process.Start();
            //执行操作
            process.StandardInput.WriteLine(cmd + " &exit");
            //将缓冲区的任何数据刷新到基础流中,（清理进程输出缓存，获取最新值）
            process.StandardInput.AutoFlush = true;
            //读取流
            string output = process.StandardOutput.ReadToEnd();
            //等待进程执行结束
            process.WaitForExit();
            process.Close();
            return filterFunc.Invoke(output);
        }
        //获取多个网卡的mac地址
        public static List<string> GetMacByIpConfig()
        {
            List<string> macMessage = new List<string>();
            int i = 0, j = 0;
            string result = ExecuteInCmd("chcp 437&&ipconfig/all");
            foreach (string item in result.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()))
            {
                i++;
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                //虚拟网卡
                if (item.StartsWith("Description") && item.Contains("Virtual"))
                {
                    continue;
                }
                //USB网卡
                if (item.StartsWith("Description") && item.Contains("USB"))
                {
                    continue;
                }
                //蓝牙网卡
                if (item.StartsWith("Description") && item.Contains("Bluetooth"))
                {
                    continue;
                }
                if (item.StartsWith("Description"))
                {
                    j = i;
                }
                if (item.StartsWith("Physical Address") && j == i - 1)
                {
                    if (!macMessage.Contains(item.Substring(36)))
                    {
                        macMessage.Add(item.Substring(36));
                    }
                }
            }
            List<string> net = macMessage;
            return net;
        }

        //执行CMD命令
        public static string ExecuteInCmd(string cmdline)
        {
            // Create a new process
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;

                // Start the cmd process
                process.Start();

                // Set AutoFlush to true to flush the output buffer automatically
                process.StandardInput.AutoFlush = true;

                // Write the command to the cmd process
                process.StandardInput.WriteLine(cmdline + "&exit");

                // Read the output of the cmd process
                string output = process.StandardOutput.ReadToEnd();

                // Wait for the cmd process to exit
                process.WaitForExit();

                // Close the process
                process.Close();

                // Return the output
                return output;
            }
        }

        public static string GetMd5(string input)//md5加密，返回16进制加密后字符（结合cid,bid）
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
        int n = 0;
    }
}
