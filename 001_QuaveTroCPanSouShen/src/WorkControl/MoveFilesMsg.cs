/*
 * Holds selection and listing state that the file views share as static fields, and performs the
 * moves. GetMovefileList refills one shared observable collection from
 * ClearRecycle.MovefileParamenter. It keeps only entries whose filesType is in the requested set
 * and attaches a size text and an icon to each. FileCheckPathtem collects the names checked in the
 * file list. MoveFiles moves a set of paths under a target folder, keeping each path's part below
 * its drive root.
 */
using QuaveTro.Infrastructure.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;


namespace QuaveTro.CPanSouShen.WorkControl
{
    public class MoveFilesMsg
    {
        /// <summary>
        /// The same instance is cleared and refilled on each call rather than replaced, so anything
        /// bound to it sees the new contents.
        /// </summary>
        public static ObservableCollection<FileParamenter> MovefileList = new ObservableCollection<FileParamenter>();
        public static List<string> FileCheckPathtem = new List<string>();
        public static List<int> FileSelectItem = new List<int>();

        public static ObservableCollection<FileParamenter> GetMovefileList(int[] fileTypes)
        {

            MovefileList.Clear();
            foreach (var item in ClearRecycle.MovefileParamenter)
            {
                // An empty fileTypes array yields an empty list.
                if (fileTypes.Contains(item.filesType))
                {
                    // The entries are shared objects, so UnitStr and bitmapImage are written onto
                    // the source items as well. An entry that throws is logged and left out.
                    try
                    {
                        //其他类型的文件，把大小增加
                        item.UnitStr = ClearRecycle.SizeText(item.Unit);
                        item.bitmapImage = convertImage(item.Name);
                        MovefileList.Add(item);
                    }
                    catch (Exception ex)
                    {

                        WelriVan.Infrastructure.Services.LogerHelper.Error("添加文件具体信息错误" + ex.ToString());
                    }

                }
            }
            return MovefileList;
        }
        /// <summary>
        /// Moves each file to the same path under <paramref name="targetFolder"/> (C:\Users\a\x.doc to
        /// D:\C盘搬家\Users\a\x.doc); a file that cannot be moved (in use, or already there) is logged and stays.
        /// Returns the paths moved.
        /// </summary>
        public static List<string> MoveFiles(IEnumerable<string> paths, string targetFolder)
        {
            var moved = new List<string>();
            foreach (var path in paths)
            {
                try
                {
                    // GetPathRoot of C:\a\b is C:\, three characters long, so a\b is appended to
                    // the target folder. A relative path has an empty root and is appended whole.
                    var target = Path.Combine(targetFolder, path.Substring(Path.GetPathRoot(path).Length));
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Move(path, target);
                    // Reached only after a successful move, so the result lists exactly the moved
                    // paths, in input order.
                    moved.Add(path);
                }
                catch (Exception ex)
                {
                    WelriVan.Infrastructure.Services.LogerHelper.Error("搬家文件失败 " + path + " " + ex.Message);
                }
            }
            return moved;
        }
        private static BitmapImage convertImage(string exePath)
        {

            try
            {
                BitmapImage bitmapImage = new BitmapImage();

                // An empty path returns a BitmapImage that was never initialized.
                if (exePath != "")
                {
                    // ExtractAssociatedIcon throws for a missing file, which falls through to the
                    // default icon below.
                    var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);

                    if (icon != null)
                    {
                        var bitmap = icon.ToBitmap();
                        MemoryStream ms = new MemoryStream();
                        bitmap.Save(ms, ImageFormat.Png);

                        bitmapImage.BeginInit();
                        // The stream is the image's source and stays open for it.
                        bitmapImage.StreamSource = ms;
                        bitmapImage.EndInit();
                    }
                }

                return bitmapImage;
            }
            catch (Exception ex)
            {
                // 创建默认图标
                var defaultBitmapImage = new BitmapImage();
                // The fallback image is loaded from a fixed absolute file path.
                string defaltIconPath = @"C:\MG\PCJK\UI\icons\未知应用.png";
                defaultBitmapImage.BeginInit();
                defaultBitmapImage.UriSource = new Uri(defaltIconPath, UriKind.Absolute);
                defaultBitmapImage.EndInit();


                Console.WriteLine("无法从可执行文件路径获取图标" + ex);
                return defaultBitmapImage;
            }

        }
    }
}
