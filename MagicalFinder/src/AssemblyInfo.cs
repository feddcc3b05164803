using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;

// アセンブリに関する一般情報は、次の属性セットによって制御されます。
// アセンブリに関連付けられた情報を変更するには、
// これらの属性値を変更してください。
[assembly: AssemblyTitle("MagicalFinder")]
[assembly: AssemblyDescription("MagicalFinder for Windows")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Sample Vendor Corp.")]
[assembly: AssemblyProduct("MagicalFinder")]
[assembly: AssemblyCopyright("Copyright 2018 Sample Vendor Corp. All rights Reserved.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// ComVisible を false に設定すると、このアセンブリ内の型は COM コンポーネントから
// 参照できなくなります。COM からこのアセンブリ内の型にアクセスする場合は、
// その型の ComVisible 属性を true に設定してください。
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("4.0.1.213")]
[assembly: AssemblyFileVersion("4.0.1.213")]
[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.MainAssembly)] /* ソースファイルが置いてあるカルチャを指定する。 */
