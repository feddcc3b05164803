/*
 * Entry point that lets the application load dependency assemblies embedded as resources in its
 * own executable. Main hooks AssemblyResolve and then hands over to App.Main. The handler is
 * consulted only when normal probing fails, and it has to be attached before any code that needs
 * those dependencies runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// アプリケーション起動クラス
    /// </summary>
    public class StartUp
    {
        /// <summary>
        /// アプリケーションの起動関数
        /// </summary>
		[STAThread]
        public static void Main()
        {
            // 依存アセンブリ解決用のイベントハンドラを登録
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

            // アセンブリ解決に失敗した場合、下部メソッドの処理後必ず処理が走る
            App.Main();
        }

        /// <summary>
        /// 依存アセンブリ読み込み処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
        {
            // アセンブリ名からリソース名を検索する
            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            // リソース名を取得
            var assemblyName = new AssemblyName(e.Name);
            // A requested full name such as "Foo, Culture=neutral" is reduced to its simple name
            // plus ".dll", giving "Foo.dll"; version and culture play no part in the match.
            var dllName = assemblyName.Name + ".dll";

            // Any manifest resource whose name ends with that file name qualifies, and the first
            // in resource order is used, so an embedded "App.Foo.dll" answers a request for Foo.
            var resourceNames = currentAssembly.GetManifestResourceNames().Where(
                s => s.EndsWith(dllName));

            // アセンブリ名が合致するリソースがあった場合
            if (resourceNames.Any())
            {
                // 該当のリソースを読み込む
                var resourceName = resourceNames.First();

                using (var stream = currentAssembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        return null;

                    // The whole resource is read into one array sized from the stream length, and
                    // the assembly is loaded from those bytes.
                    var block = new byte[stream.Length];

                    try
                    {
                        stream.Read(block, 0, block.Length);

                        // バイナリ配列からアセンブリの読み込みを行い、返却する
                        return Assembly.Load(block);
                    }
                    catch (IOException)
                    {

                        // Returning null on a read or image-format failure hands the failure back
                        // to the runtime, which then reports the assembly as not found.
                        return null;
                    }
                    catch (BadImageFormatException)
                    {
                        return null;
                    }
                }
            }

            // 該当がないのでnullを返却する
            return null;
        }
    }
}
