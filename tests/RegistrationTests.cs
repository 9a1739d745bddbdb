using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using MineLinDTM;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("MonoRegistry", "FFCommDTM.Tests")]

/// <summary>
/// Mono keeps the registry in files, HKEY_CLASSES_ROOT and HKEY_LOCAL_MACHINE under
/// MONO_REGISTRY_PATH: the tests keep theirs in "registry" beside them, set before any key is read.
/// </summary>
public class MonoRegistry : XunitTestFramework
{
	public MonoRegistry(IMessageSink messageSink) : base(messageSink)
	{
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
			Path.Combine(Path.GetDirectoryName(typeof(MonoRegistry).Assembly.Location), "registry"));
	}
}

/// <summary>
/// COM registration. Mono's RegistrationServices throws NotImplementedException, so the test writes
/// the class key as RegisterAssembly writes it and calls the class's register functions as it does.
/// </summary>
public class RegistrationTests
{
	static void Call(Type attribute, string strKey)
	{
		Array.Find(typeof(CFFDriverMain).GetMethods(), m => m.IsDefined(attribute, false)).Invoke(null, new object[] { strKey });
	}

	[Fact]
	public void RegisterClassWritesTheFdtCategoriesAndUnregisterClassRemovesTheClasssOwn()
	{
		const string Dtm = "{036D1490-387B-11D4-86E1-00E0987270B9}";
		string strClass = "CLSID\\{" + typeof(CFFDriverMain).GUID.ToString().ToUpper() + "}";
		Registry.ClassesRoot.CreateSubKey(strClass + "\\Implemented Categories").Close();
		// Every Windows machine has this key.
		Registry.ClassesRoot.CreateSubKey("Component Categories").Close();
		try
		{
			Call(typeof(ComRegisterFunctionAttribute), "HKEY_CLASSES_ROOT\\" + strClass);
			RegistryKey implemented = Registry.ClassesRoot.OpenSubKey(strClass + "\\Implemented Categories");
			// Mono keeps key names in lower case; Windows compares them without case too.
			Assert.Equal(Dtm, Assert.Single(implemented.GetSubKeyNames()), true);
			RegistryKey categories = Registry.ClassesRoot.OpenSubKey("Component Categories");
			Assert.Equal(10, categories.SubKeyCount);
			Assert.Equal("FDT DTM", categories.OpenSubKey(Dtm).GetValue(""));
			Assert.Equal("FDT DTM Communication", categories.OpenSubKey("{036D1494-387B-11D4-86E1-00E0987270B9}").GetValue("409"));

			Call(typeof(ComUnregisterFunctionAttribute), "HKEY_CLASSES_ROOT\\" + strClass);
			Assert.Empty(implemented.GetSubKeyNames());
		}
		finally
		{
			Registry.ClassesRoot.DeleteSubKeyTree("CLSID");
			Registry.ClassesRoot.DeleteSubKeyTree("Component Categories");
		}
	}
}
