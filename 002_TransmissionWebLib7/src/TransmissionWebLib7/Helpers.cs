/*
 * Provides static helpers for display formatting, conversion between dates and seconds since 1970,
 * and JSON persistence of any object in the application's isolated storage through Json.NET.
 * Torrent's display properties call the formatting methods, and LoadFile and SaveFile work as a
 * pair keyed by file name.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Newtonsoft.Json;
namespace TransmissionWebLib7 {
    public class Helpers {
        #region Formats
        /// <summary>
        /// Unit names, indexed by how many times FormatBytes divided by 1024.
        /// </summary>
        private static string[] formats = { "bytes", "KB", "MB", "GB", "TB", "PB" };
        /// <summary>
        /// Divides by 1024 until the value is under 1024 and keeps two decimals. For example, 500
        /// gives "500 bytes", 1536 gives "1.5 KB", and 3145728 divides twice to give "3 MB".
        /// </summary>
        public static string FormatBytes(long bytes) {
            decimal bytesLong = bytes;
            int i = 0;
            if (bytesLong >= 1024) {
                while (bytesLong / 1024 >= 1024) {
                    bytesLong = bytesLong / 1024;
                    i++;
                }
                bytesLong = bytesLong / 1024;
                i++;
            }

            return Math.Round(bytesLong, 2) + " " + formats[i];
        }
        public static string BytesToPercent(long completed, long total) {
            float completedF = completed;
            float totalF = total;
            // Guards the division: a zero total, or nothing completed, gives "0%".
            if (completedF == 0 || totalF == 0) return "0%";
            return Math.Round((decimal)completedF / (decimal)totalF * 100, 2) + "%";
        }
        public static decimal BytesToPercentDecimal(long completed, long total) {
            float completedF = completed;
            float totalF = total;
            if (completedF == 0 || totalF == 0) return 0;
            return Math.Round((decimal)completedF / (decimal)totalF * 100, 2);
        }
        /// <summary>
        /// Treats the value as seconds after midnight on 1 January 1970, with no time-zone
        /// conversion; JSONLongFromDate does the reverse.
        /// </summary>
        public static DateTime JSONLongToDate(double jsonValue) {
            DateTime dt = new DateTime(1970, 1, 1);
            return dt.AddSeconds(jsonValue);
        }
        public static double JSONLongFromDate(DateTime dt) {
            DateTime start = new DateTime(1970, 1, 1);
            return dt.Subtract(start).TotalSeconds;
        }
        #endregion

        #region Isolated Storage
        public static T LoadFile<T>(string Name) {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication()) {
                // Because of OpenOrCreate, a missing file is created empty and returns default(T),
                // the same result as a file that fails to deserialize.
                using (IsolatedStorageFileStream isfs = isf.OpenFile(Name, FileMode.OpenOrCreate)) {
                    using (StreamReader reader = new StreamReader(isfs)) {
                        if (isfs.Length == 0)
                            return default(T);

                        try {
                            JsonSerializer serializer = new JsonSerializer();
                            return (T)serializer.Deserialize(reader, typeof(T));
                        }
                        catch (Exception) {
                            return default(T);
                        }
                    }
                }
            }
        }

        public static void SaveFile<T>(string Name, T obj) {
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create replaces any earlier content, and the writer is closed before the
            // stream so its buffered JSON is flushed.
            IsolatedStorageFileStream isfs = isf.OpenFile(Name, FileMode.Create);
            StreamWriter writer = new StreamWriter(isfs);

            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer, obj);
            writer.Close();

            isfs.Close();
            isf.Dispose();
        }
        #endregion
    }
}
