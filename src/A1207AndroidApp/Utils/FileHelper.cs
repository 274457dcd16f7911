/*
 * Manages the app's files under an A1207 folder in external storage. The ascans folder holds
 * packets (.bin), screenshots (.png) and a single measurement data file, and the bscans folder
 * holds B-scan data (.csv) and screenshots. Save methods create the folders first and append a
 * fixed extension to a caller-given base name, so the paired remove methods find every file of one
 * base name. Most save and load paths catch exceptions, log the message and report failure through
 * false or null; SaveMeasureData and WriteExceptionFile let errors propagate.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Java.Lang;
using A1207AndroidApp.Communication;
using A1207AndroidApp.Measures;
using System;
using System.IO;
using Path = System.IO.Path;

namespace A1207AndroidApp.Utils
{
    public class FileHelper
    {
        public static string PACKET_FILE_EXTENSION = ".bin";
        public static string SCREENSHOT_EXTENSION = ".png";
        public static string DATA_FILE_EXTENSION = ".csv";
     
   
        /// <summary>
        /// Recomputed on every access from the external storage directory, with a trailing slash so
        /// the subfolder names combine beneath it.
        /// </summary>
        public static string ROOT_PATH
        {
            get
            {
                return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/A1207/";
            }
        }

        public static string ASCANS_PATH
        {
            get
            {
                return Path.Combine(ROOT_PATH, "ascans/");
            }
        }

        public static string BSCANS_PATH
        {
            get
            {
                return Path.Combine(ROOT_PATH, "bscans/");
            }
        }

        public static string DATA_FILE
        {
            get
            {
                // A fixed name inside the ascans folder, so each SaveMeasureData call overwrites
                // the same file.
                return GetAscanFilePath("data_v3" + DATA_FILE_EXTENSION);
            }
        }

        /// <summary>
        /// The name is the current Unix time in seconds, so two saves within the same second get
        /// the same base name.
        /// </summary>
        public static string GetFreshFileName()
        {
            return DateTimeHelper.DatetimeToTimestamp(DateTime.Now).ToString();
        }

        /// <summary>
        /// The root is created before the subfolder, and each step is skipped when its folder
        /// already exists.
        /// </summary>
        private static void CheckAscanFolders()
        {
            if (!Directory.Exists(ROOT_PATH))
                Directory.CreateDirectory(ROOT_PATH);

            if (!Directory.Exists(ASCANS_PATH))
                Directory.CreateDirectory(ASCANS_PATH);
        }

        private static void CheckBscanFolders()
        {
            if (!Directory.Exists(ROOT_PATH))
                Directory.CreateDirectory(ROOT_PATH);

            if (!Directory.Exists(BSCANS_PATH))
                Directory.CreateDirectory(BSCANS_PATH);
        }

        public static string GetAscanFilePath(string fileName)
        {
            return Path.Combine(ASCANS_PATH, fileName);
        }

        public static string GetBscanFilePath(string fileName)
        {
            return Path.Combine(BSCANS_PATH, fileName);
        }

        public static void SaveMeasureData(MeasureData data)
        {
            // Null data is ignored, and write errors are not caught here.
            if (data == null)
                return;

            CheckAscanFolders();

            var filePath = DATA_FILE;
            var lines = MeasureData.Serialize(data);
            File.WriteAllLines(filePath, lines);
        }

        public static MeasureData LoadDataFromFile()
        {
            // Returns null when the file is missing or deserialization throws, but read errors
            // from ReadAllLines fall outside the try and propagate.
            if (File.Exists(DATA_FILE))
            {
                var lines = File.ReadAllLines(DATA_FILE);
                try
                {
                    return MeasureData.Deserialize(lines);
                }
                catch(System.Exception e)
                {
                    LogHelper.Error(e.Message);
                }
            }
            return null;
        }

        public static bool SaveAscanPacket(Packet packet, string fileName)
        {
            if (packet == null)
                return false;

            CheckAscanFolders();

            var fullFileName = GetAscanFilePath(fileName + PACKET_FILE_EXTENSION);

            try
            {
                // Stores the packet bytes unchanged, in the form Packet.CreateFromBytes accepts.
                System.IO.File.WriteAllBytes(fullFileName, packet.Bytes);
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e.Message);
                return false;
            }
        }

        public static bool SaveAscanScreenshot(View view, string fileName)
        {
            CheckAscanFolders();

            var fullFileName = GetAscanFilePath(fileName + SCREENSHOT_EXTENSION);
            return SaveScreenshot(view, fullFileName);
        }

        public static bool SaveBscanScreenshot(View view, string fileName)
        {
            CheckBscanFolders();

            var fullFileName = GetBscanFilePath(fileName + SCREENSHOT_EXTENSION);
            return SaveScreenshot(view, fullFileName);
        }

        private static bool SaveScreenshot(View view, string fileName)
        {
            try
            {
                // The drawing cache is enabled only while the bitmap is taken from it.
                view.DrawingCacheEnabled = true;
                using Bitmap bmp = Bitmap.CreateBitmap(view.DrawingCache);
                view.DrawingCacheEnabled = false;

                using var stream = new FileStream(fileName, FileMode.Create);
                // Writes a PNG at quality 100, and FileMode.Create replaces any earlier file of
                // that name.
                bmp.Compress(Bitmap.CompressFormat.Png, 100, stream);
                stream.Flush();
                stream.Close();
                bmp.Recycle();
                bmp.Dispose();

                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e.Message);
                return false;
            }
        }

        public static void RemoveAscanFiles(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return;

            // The extension is stripped, so passing either the .bin or the .png name removes both
            // files of that base name; missing files are skipped.
            var rawName = Path.GetFileNameWithoutExtension(fileName);

            var file = GetAscanFilePath(rawName) + PACKET_FILE_EXTENSION;
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);

            file = GetAscanFilePath(rawName) + SCREENSHOT_EXTENSION;
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);
        }

        //BSCAN

        public static bool SaveBscanData(MeasureBscan bscan, string fileName)
        {
            CheckBscanFolders();

            var fullFileName = GetBscanFilePath(fileName + DATA_FILE_EXTENSION);

            try
            {
                var lines = MeasureBscan.Serialize(bscan);
                File.WriteAllLines(fullFileName, lines);
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e.Message);
                return false;
            }
        }

        public static FileInfo[] GetBscanList()
        {
            var directory = new DirectoryInfo(BSCANS_PATH);
            if (!directory.Exists)
                return new FileInfo[0];

            // Only top-level .png files are listed, so a B-scan appears through its screenshot; a
            // missing folder yields an empty array.
            var pngFiles = directory.GetFiles(searchPattern: "*" + SCREENSHOT_EXTENSION, searchOption: SearchOption.TopDirectoryOnly);
            return pngFiles;
        }

        public static void RemoveBscanFiles(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return;

            var rawName = Path.GetFileNameWithoutExtension(fileName);

            // Same pairing as RemoveAscanFiles, applied to the .csv data and the .png screenshot.
            var file = GetBscanFilePath(rawName) + DATA_FILE_EXTENSION;
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);

            file = GetBscanFilePath(rawName) + SCREENSHOT_EXTENSION;
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);
        }

        //Открытие сохраненных линий Bscan
        public static MeasureBscanDescription LoadMinMaxFromFile(string fileName)
        {
            // The caller passes a base name without extension, and .csv is appended here; the
            // result is null when the file is missing or parsing throws.
            fileName = GetBscanFilePath(fileName + DATA_FILE_EXTENSION);
            if (File.Exists(fileName))
            {
                var lines = File.ReadAllLines(fileName);
                try
                {
                    return MeasureBscan.DeserializeMinMax(lines);
                }
                catch (System.Exception e)
                {
                    LogHelper.Error(e.Message);
                }
            }
            return null;
        }

        public static void WriteExceptionFile(string prefix, System.Exception e)
        {
            // Writes the full exception text to error_ plus the prefix plus .txt in the root,
            // replacing an earlier file with the same prefix; the root folder is not created here
            // and must already exist.
            var logFilePath = Path.Combine(ROOT_PATH, "error_" + prefix + ".txt");
            File.WriteAllText(logFilePath, e.ToString());
        }
    }
}
