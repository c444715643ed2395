using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaveTro.Infrastructure.Models;

namespace QuaveTro.Infrastructure.Services
{
    public class GetFilepath : IGetFilepath
    {
        public static List<FilePath> allfilePaths = new List<FilePath>();
        public List<FilePath> GetFilespath()
        {
            // Read anew on every scan, not added to the last scan's list.
            allfilePaths.Clear();
            try
            {
                //每一行对应的字段均为： 
                //ID, 检测方式, 检测类型, 路径, 文件名
                StreamReader streamReader = new StreamReader("C:\\MG\\PCJK\\UI\\Data\\files.txt");
                string strLine = "";
                ArrayList aryLine = new ArrayList();
                //此处采用一行一行的读文件
                while (strLine != null)
                {
                    strLine = streamReader.ReadLine();
                    if (strLine != null)
                        aryLine.Add(strLine);
                }
                streamReader.Close();
               
                Console.WriteLine(aryLine);
                foreach (var line in aryLine)
                {
                     GetData(Convert.ToString(line));
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
            }
            return allfilePaths;
        }
        private void GetData(string data)
        {
            List<string> stringPath = new System.Collections.Generic.List<string>(data.Split('，'));
            if (stringPath.Count != 4)
            {
                return;
            }
            List<string> dataParts = new List<string>(Convert.ToString(stringPath[3]).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
            if (dataParts[0].Contains("$"))
            {
                dataParts[0] = Environment.GetEnvironmentVariable(dataParts[0].Substring(1));
            }
            else
            {

                string tmpStr=dataParts[0];
                dataParts[0] = Environment.GetEnvironmentVariable(tmpStr.Replace("%",""));
            }
                
            string tmp = "";
            for (int i = 0; i <= (dataParts.Count - 1); i++)
            {
                tmp = tmp+dataParts[i] + @"\";
            }
            stringPath[3] = tmp.Substring(0,tmp.Length-1);
            //4列，最读出来的数据写入新集合
            if (stringPath.Count == 4)
            {
                allfilePaths.Add(new FilePath
                {
                    Id = stringPath[0],
                    CheckType = stringPath[1],
                    Type = stringPath[2],
                    Name = stringPath[3],
                    Match = dataParts[dataParts.Count-1]
                });
            }
        }
    }
}
