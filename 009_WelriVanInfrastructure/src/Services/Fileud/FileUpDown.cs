/*
 * Static helpers for the file API at GlobalStatics.Shttp. DownloadFile fetches one file by id
 * synchronously with a Range request, writes it into a directory and queues SQL updates for the
 * Filedownload table on GlobalQueue2. It reports the outcome through a bool and a result code.
 * FileIdByUpload and FileIdByUploadCommon post a file as multipart form data and return the id
 * from the JSON "data" field, or null on failure. DownloadFilenowid, FileName and
 * GlobalStatics.isNextOne are static state set during a download, so every caller sees the same
 * values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Utils;

namespace WelriVan.Infrastructure.Services.Fileud
{
    public class FileUpDown
    {
        /// <summary>
        /// Holds the full URL of the download in progress. It is set at the start of DownloadFile
        /// and cleared to null in its finally block.
        /// </summary>
        public static string  DownloadFilenowid;
        /// <summary>
        /// Last file name resolved by DownloadFile. It is reset on each call and returned through
        /// fileNameSave when an exception occurs.
        /// </summary>
        private static string FileName = string.Empty;
        private static bool softReStart = false;

        #region   Olddownload
        /// <summary>
        /// URL takes a file id, not an address; the id is appended to the download endpoint and
        /// also used as downid in the SQL. getFileRes is 0 on success, 1 on an exception and 2 when
        /// the written size differs from the server's total.
        /// </summary>
        public static bool DownloadFile(string URL,   string directory, long fileStart, out int getFileRes, out string fileNameSave)
        {
            FileName = string.Empty;
            var file_downId = URL;
            URL = GlobalStatics.Shttp + "api/v1/bizFile/down/" + URL;
            DownloadFilenowid = URL;

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream responseStream = null;
            Stream stream = null;
            try
            { 
                request = (HttpWebRequest)WebRequest.Create(URL);
                request.AddRange(fileStart);//设置Range值 
                request.UserAgent = "Mozilla/5.0 (Linux; Android 5.0; SM-G900P Build/LRX21T) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/73.0.3683.103 Mobile Safari/537.36";
				   response = (HttpWebResponse)request.GetResponse();

                //获取文件长度
                var fileLength = response.ContentLength;   //本次获取文件长度，不是文件总长度
                responseStream = response.GetResponseStream();
                string fileName = null;
                var contentDisposition = response.Headers["Content-Disposition"]; //Content-Disposition: attachment;filename=FileName.txt 
                // A Content-Range such as "bytes 0-999/1000" is split on '-' and then '/' to get
                // the total, 1000. A reply without this header throws here and ends with code 1.
                var contentRange = response.Headers["Content-Range"].Split('-')[1];
                var filesize = Convert.ToInt64( contentRange.Split('/')[1]);
                // When the server total equals fileStart, nothing is written: fileName stays null
                // and the row is still marked finished below.
                if (filesize != fileStart)
				{
					if (!string.IsNullOrEmpty(contentDisposition))
				   {
					   int startIndex = contentDisposition.IndexOf("filename=");
					   if (startIndex >= 0)
					   {
							fileName = StringUtils.HeaderParameterValue(contentDisposition.Substring(startIndex + 9));
							byte[] b = Encoding.GetEncoding("ISO-8859-1").GetBytes(fileName);
							fileName = Path.GetFileName(Encoding.UTF8.GetString(b));
						}
				   }
				   if (string.IsNullOrEmpty(fileName))
				   {
				       // The fallback name is the last URL segment, which is the file id.
				       fileName = Path.GetFileName(URL);//从URL地址得到文件名
				   }
					fileNameSave = fileName;
					FileName = fileName;

					// Single quotes in the name are doubled for the SQL string literal.
					string sqldown = $"update Filedownload set filename='{fileName.Replace("'", "''")}'  where downid={file_downId};";
					// Queued behind the row's insert or reset that Getdownfileisexist queued before this download.
					GlobalQueue2.Enqueue(new MyQueueLink2 { sql = sqldown, sqljobnumber = "Setsqldata" });

					string filePath = Path.Combine(directory, fileName);
				   // A non-zero start appends to the existing file; zero recreates it.
				   if (fileStart != 0)
						stream = new FileStream(filePath, FileMode.Append);
				   else
					  stream = new FileStream(filePath, FileMode.Create);
				    byte[] bArr = new byte[1024 * 8];
					int size = -1;
				    while ((size = responseStream.Read(bArr, 0, bArr.Length)) > 0)
                    {
                        stream.Write(bArr, 0, size);
                        stream.Flush();
                    }

					Console.WriteLine(fileName + "文件下载完毕");
				    //下载一个文件完毕，结果与 调用接口文件字节数对比
					if (ComputerWorks.FindfileSize(fileName) != filesize)
					{
						Console.WriteLine(fileName + "文件下载完毕,但是字节不相等");
						 getFileRes = 2;
						return false;
					}
					else
					Console.WriteLine(fileName + "文件下载完毕,并且字节相等");
   
				}
				// Reached when the size matched or there was nothing to download.
				string sql = $"update Filedownload set isDownFinsh='YES',isexist='YES'  where downid={file_downId};";
				GlobalQueue2.Enqueue(new MyQueueLink2 { sql = sql, sqljobnumber = "Setsqldata" });
				getFileRes = 0;
			    fileNameSave = fileName;
				return true;
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                LogerHelper.Error("文件下载异常" + ex, null);
				getFileRes = 1;
                // Returns the static FileName, which is empty when the failure came before a name
                // was resolved.
                fileNameSave = FileName;
                return false;
            }

            finally
            {
               // Set on every exit, success or failure.
               GlobalStatics.isNextOne = true;
			    
				if (stream != null)
			   {
				   stream.Close();
				   stream.Dispose();
			   }

			   if (responseStream != null)
			   {
				   responseStream.Close();
				   responseStream.Dispose();
			   }

			   if (response != null)
			   {
				   response.Close();
				   response.Dispose();
			   }

			   // Aborting after the streams are closed releases anything still held for this
			   // request.
			   if (request != null)
				  request.Abort();

				DownloadFilenowid = null;
			}
        }
        #endregion

        /// <summary>
        /// 获取文件id，发送巡视截图到服务器
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="userId"></param>
        /// <param name="equipmentId"></param>
        /// <param name="inspectionPlanName"></param>
        /// <returns></returns>
        public static async Task<string> FileIdByUpload(string filePath,string userId,string equipmentId,string inspectionPlanName)
        {
            string url = GlobalStatics.Shttp + "api/v1/bizFile/upload/watermark";
            try 
            {
                // The whole file is read into memory. Name and FileName carry explicit quotes
                // because ContentDispositionHeaderValue writes them as given.
                using (var client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent()) 
                    {
						var fileContent = new ByteArrayContent(File.ReadAllBytes(filePath));
						fileContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
						{
							Name = "\"file\"",
							FileName = "\"" + Path.GetFileName(filePath) + "\"",
						};
                        fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream"); 
						content.Add(fileContent);
						// Extra form fields sent with the screenshot; their names are quoted the
						// same way.
						content.Add(new StringContent(userId), "\"userId\"");
						content.Add(new StringContent(equipmentId), "\"equipmentId\"");
						content.Add(new StringContent(inspectionPlanName), "\"inspectionPlanName\"");
						var response = await client.PostAsync(url, content);
						await Console.Out.WriteLineAsync(content.ToString());
						// The body is parsed whatever the HTTP status, and no code field is
						// checked. A missing "data" node throws, is caught below and gives null.
						string responseString = await response.Content.ReadAsStringAsync();
						// 解析json文件
						JObject jsonResponse = JObject.Parse(responseString);

						// 获取data节点下的值
						string dataValue = jsonResponse["data"].ToString();
						Console.WriteLine("获取文件id" + dataValue);
						return dataValue;
					}
				}
			}
			catch (Exception ex)
            {
                LogerHelper.Error("获取巡视截图id异常" + ex, null);
                return null;
            }


        }


        /// <summary>
        /// 上传文件到服务器，获取文件id
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static async Task<string> FileIdByUploadCommon(string filePath)
        {
            // The same multipart upload without extra fields. Here success requires the JSON
            // "code" to be "00000"; any other code, a parse error or an exception gives null.
            string url = GlobalStatics.Shttp + "api/v1/bizFile/upload";
            try
            {
                using (var client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent())
                    {
                        var fileContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                        fileContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                        {
                            Name = "\"file\"",
                            FileName = "\"" + Path.GetFileName(filePath) + "\"",
                        };
                        fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                        content.Add(fileContent);
                        var response = await client.PostAsync(url, content);
                        string responseString = await response.Content.ReadAsStringAsync();
                        // 解析json文件
                        JObject jsonResponse = JObject.Parse(responseString);
                        // 检查code是否成功
                        string code = jsonResponse["code"]?.ToString();
                        if (code == "00000")
                        {
                            string fileId = jsonResponse["data"]?.ToString();
                            Console.WriteLine("文件上传成功，文件ID: " + fileId);
                            return fileId;
                        }
                        else
                        {
                            // The raw response is printed so the server's error message can be
                            // seen.
                            Console.WriteLine("文件上传失败，返回信息: " + responseString);
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取文件id异常" + ex, null);
                return null;
            }


        }
    }
}
