/*
 * Writes log lines in the form "timestamp|Level|Class.Method message" to the System.Diagnostics
 * trace listeners. Warn, Error and Fatal also append the line to MagicalFinder.log in a
 * MagicalFinder folder under the temp path. Initialize must run before the first file write,
 * because it sets the folder DebugLogRotate uses; until then that field is null and the directory
 * listing throws. File work, including rotation once the file passes 1 MB, runs under one lock per
 * instance, and exceptions from it reach the caller of the logging method.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;

namespace MagicalFinder.Shared
{
    public class LoggingService
    {
        private const int MAX_FILE_SIZE = 0x100000; //1,048,576 Byte = 1MB
        private const int MAX_FILE_COUNT = 6; //6 file
        private String logUploadFolder = null;
        /// <summary>
        /// Serializes rotation and appends among threads sharing this instance; separate instances
        /// or processes are not coordinated.
        /// </summary>
        private object LockObject = new object();
        
        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // GetTempPath ends with a directory separator, so plain concatenation yields a valid
            // path. CreateDirectory does nothing if the folder already exists.
            logUploadFolder = Path.GetTempPath() + "MagicalFinder";
            Directory.CreateDirectory(logUploadFolder);
        }

        /// <summary>
        /// トレースログを記録する
        /// </summary>
        /// <param name="message">ログメッセージ</param>
        /// <param name="classname">呼び出し元クラス名</param>
        /// <param name="methodname">呼び出し元メソット名</param>
        public void Trace(string message, string classname, [CallerMemberName] string methodname = "")
        {
            // The compiler fills methodname from the calling member's name when the argument is
            // omitted. Trace, Debug and Info write only to trace listeners, never to the file.
            System.Diagnostics.Trace.WriteLine(String.Format("{0}|Trace|{1}.{2} {3}", DateTime.Now.ToString(), classname, methodname, message));
        }

        /// <summary>
        /// デバッグログを記録する
        /// </summary>
        /// <param name="message">ログメッセージ</param>
        /// <param name="classname">呼び出し元クラス名</param>
        /// <param name="methodname">呼び出し元メソット名</param>
        public void Debug(string message, string classname, [CallerMemberName] string methodname = "")
        {
            System.Diagnostics.Trace.WriteLine(String.Format("{0}|Debug|{1}.{2} {3}", DateTime.Now.ToString(), classname, methodname, message));
        }

        /// <summary>
        /// インフォメーションログを記録する
        /// </summary>
        /// <param name="message">ログメッセージ</param>
        /// <param name="classname">呼び出し元クラス名</param>
        /// <param name="methodname">呼び出し元メソット名</param>
        public void Info(string message, string classname, [CallerMemberName] string methodname = "")
        {
            System.Diagnostics.Trace.WriteLine(String.Format("{0}|Info|{1}.{2} {3}", DateTime.Now.ToString(), classname, methodname, message));
        }

        /// <summary>
        /// 警告ログを記録する
        /// </summary>
        /// <param name="message">ログメッセージ</param>
        /// <param name="classname">呼び出し元クラス名</param>
        /// <param name="methodname">呼び出し元メソット名</param>
        public void Warn(string message, string classname, [CallerMemberName] string methodname = "")
        {
            String LogMessage = String.Format("{0}|Warn|{1}.{2} {3}", DateTime.Now.ToString(), classname, methodname, message);
            System.Diagnostics.Trace.WriteLine(LogMessage);
            DebugLogRotate(LogMessage);
        }

        /// <summary>
        /// エラーログを記録する
        /// </summary>
        /// <param name="message">ログメッセージ</param>
        /// <param name="classname">呼び出し元クラス名</param>
        /// <param name="methodname">呼び出し元メソット名</param>
        public void Error(string message, string classname, [CallerMemberName] string methodname = "")
        {
            String LogMessage = String.Format("{0}|Error|{1}.{2} {3}", DateTime.Now.ToString(), classname, methodname, message);
            System.Diagnostics.Trace.WriteLine(LogMessage);
            DebugLogRotate(LogMessage);
        }

        /// <summary>
        /// 致命的なエラーログを記録する
        /// </summary>
        /// <param name="message">ログメッセージ</param>
        /// <param name="classname">呼び出し元クラス名</param>
        /// <param name="methodname">呼び出し元メソット名</param>
        public void Fatal(string message, string classname, [CallerMemberName] string methodname = "")
        {
            String LogMessage = String.Format("{0}|Fatal|{1}.{2} {3}", DateTime.Now.ToString(), classname, methodname, message);
            System.Diagnostics.Trace.WriteLine(LogMessage);
            DebugLogRotate(LogMessage);
        }

        /// <summary>
        /// ログローテーションを行いつつ、ログファイルに書き込む。
        /// ファイルは古い順に6個まで
        /// </summary>
        private void DebugLogRotate(string LogMessage)
        {
            lock (LockObject)
            {
                //
                // Logローテーション
                //
                string[] existingFiles = Directory.GetFiles(logUploadFolder, "MagicalFinder*");
                // Files are taken in the order Directory.GetFiles returns them, and rotation
                // starts only when the first listed file exceeds MAX_FILE_SIZE. An empty folder
                // skips straight to the write.
                if ((existingFiles.Length != 0) && (new FileInfo(existingFiles[0]).Length > MAX_FILE_SIZE))
                {
                    if (existingFiles.Length >= MAX_FILE_COUNT)
                    {
                        //ファイル数が6個以上の場合
                        //一番新しいファイルを除外して名前を変更
                        for (int i = existingFiles.Length - 2; i >= 0; i--)
                        {
                            string fileName = String.Format("MagicalFinder{0:000}.log", i);   //i番目の新しいファイルの名前を設定
                            File.Delete(Path.Combine(logUploadFolder, fileName));
                            File.Move(Path.Combine(logUploadFolder, existingFiles[i]), Path.Combine(logUploadFolder, fileName));
                        }
                    }
                    else
                    {
                        //ファイル数が5個以下の場合
                        for (int i = existingFiles.Length - 1; i >= 0; i--)
                        {
                            // With fewer than six files, every listed entry i is renamed to
                            // MagicalFinder{i:000}.log; for example, three files become 000, 001
                            // and 002.
                            string fileName = String.Format("MagicalFinder{0:000}.log", i);   //i番目の新しいファイルの名前を設定
                            File.Move(Path.Combine(logUploadFolder, existingFiles[i]), Path.Combine(logUploadFolder, fileName));
                        }
                    }
                }

                //
                // ログを書き込む
                //
                using (StreamWriter writer = new StreamWriter(Path.Combine(logUploadFolder, "MagicalFinder.log"), true))
                {
                    // The writer opens in append mode, so after a rotation a new MagicalFinder.log
                    // is created. Disposing the writer closes the file before the lock is
                    // released.
                    writer.WriteLine(LogMessage);
                    writer.Flush();
                };
            }
        }
    }
}
