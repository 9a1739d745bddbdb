// Stand-in for the FDT frame application: a console program that plays the frame's part for one
// DTM instance. It finds the DTM class by its ProgId (there is no COM here), creates it, hands it
// the frame's container and runs one command a run on a project file that holds the DTM's data. It
// opens the user interface of a function in a window.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using CWBASEINTERFACESLib;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;

namespace Frame
{
	public static class Program
	{
		public const string DtmProgId = "CWFDTCOMM.FFCOMMDTM";
		public const string SystemTag = "FFCOMM_1";

		private const string _cstrUsage = "usage: Frame.exe create|info|functions|gui <id>|open <id>|doc <id>|config [user] [level] [project]|"
			+ "get-parameters|set-parameters <xml-file>|invoke <id>|channels <project-file>";

		/// <summary>
		/// The COM servers installed beside the frame: the DTM and the user interfaces it names.
		/// </summary>
		private static readonly string[] _astrServers = { "MineLinDTM", "FFGUI", "SDKLiveListModule" };

		public static int Main(string[] args)
		{
			if (args.Length < 2 || (args[0] != "create" && !File.Exists(args[args.Length - 1])))
			{
				Console.Error.WriteLine(_cstrUsage);
				return 2;
			}
			string strProject = args[args.Length - 1];
			FrameContainer container = new FrameContainer(Console.Out, AppDomain.CurrentDomain.BaseDirectory);
			object dtm = CreateDtm(DtmProgId);
			bool bCreate = args[0] == "create";
			if (bCreate)
			{
				((UCOMIPersistStreamInit)dtm).InitNew();
			}
			else
			{
				container.PersistentData = File.ReadAllBytes(strProject);
				((UCOMIPersistPropertyBag)dtm).Load(container, null);
			}
			Print("Environment", ((IDtm)dtm).Environment(SystemTag, container));
			int iResult = bCreate ? Create((IDtm)dtm, container, strProject) : Run((IDtm)dtm, args);
			Print("PrepareToRelease", ((IDtm)dtm).PrepareToRelease());
			return iResult;
		}

		/// <summary>
		/// Creates the class of the loaded assemblies (and of the COM servers beside the frame)
		/// whose ProgId attribute names the given ProgId.
		/// </summary>
		public static object CreateDtm(string strProgId)
		{
			foreach (string strServer in _astrServers)
			{
				Assembly.Load(strServer);
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in assembly.GetTypes())
				{
					foreach (ProgIdAttribute progId in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
					{
						if (progId.Value == strProgId)
						{
							return Activator.CreateInstance(type);
						}
					}
				}
			}
			throw new TypeLoadException("No class has the ProgId " + strProgId);
		}

		/// <summary>
		/// The device type document InitNew takes: the first DtmDeviceType of the DTM's information.
		/// </summary>
		public static string DeviceType(IDtm dtm)
		{
			XmlDocument info = new XmlDocument();
			info.LoadXml(((IDtmInformation)dtm).GetInformation());
			XmlNode deviceType = info.GetElementsByTagName("DtmDeviceType", "x-schema:FDTDataTypesSchema.xml")[0];
			return "<FDT xmlns=\"x-schema:DTMInitSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" + deviceType.OuterXml + "</FDT>";
		}

		/// <summary>The user information document Config takes.</summary>
		public static string UserInformation(string strUser, string strLevel, string strProject)
		{
			return "<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userName=\"" + SecurityElement.Escape(strUser)
				+ "\" userLevel=\"" + SecurityElement.Escape(strLevel) + "\" projectName=\"" + SecurityElement.Escape(strProject) + "\"/></FDT>";
		}

		/// <summary>The function call document of a function id.</summary>
		public static string FunctionCall(string strFunctionId)
		{
			return "<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:DTMFunctionsSchema.xml\">"
				+ "<FDTFunctionCall func:functionId=\"" + SecurityElement.Escape(strFunctionId) + "\"/></FDT>";
		}

		/// <summary>
		/// Opens the user interface of a function as a frame does: the control of the ProgId the DTM
		/// names for it, shown in a window and connected to the DTM through the DTM's GUI connector;
		/// closing the window ends it. Null when the DTM names no user interface for the function.
		/// </summary>
		public static Form Open(IDtm dtm, string strFunctionId)
		{
			string strProgId = ((IDtmActiveXInformation)dtm).GetActiveXProgId(FunctionCall(strFunctionId));
			if (strProgId == "")
			{
				return null;
			}
			Control control = (Control)CreateDtm(strProgId);
			Form form = new Form();
			form.Text = strProgId;
			form.AutoSize = true;
			form.Controls.Add(control);
			form.Show();
			ICWGUIConnector connector = ((ICWGUIConnProvider)dtm).GetGuiConnector();
			int iFunctionId = int.Parse(strFunctionId);
			string strInvokeId = Guid.NewGuid().ToString();
			if (!connector.StartActiveXModule(iFunctionId, strInvokeId, control))
			{
				form.Dispose();
				return null;
			}
			form.FormClosed += delegate { connector.CloseActiveXModule(iFunctionId, strInvokeId); };
			return form;
		}

		private static int Create(IDtm dtm, FrameContainer container, string strProject)
		{
			bool bResult = dtm.InitNew(DeviceType(dtm));
			Print("InitNew", bResult);
			((UCOMIPersistPropertyBag)dtm).Save(container, true, true);
			File.WriteAllBytes(strProject, container.PersistentData);
			return bResult ? 0 : 1;
		}

		private static int Run(IDtm dtm, string[] args)
		{
			string strArg = args.Length > 2 ? args[1] : null;
			switch (args[0])
			{
				case "info":
					Print("GetInformation", ((IDtmInformation)dtm).GetInformation());
					break;
				case "functions":
					Print("GetFunctions", dtm.GetFunctions(""));
					break;
				case "gui":
					Print("GetActiveXProgId", ((IDtmActiveXInformation)dtm).GetActiveXProgId(FunctionCall(strArg)));
					Print("GetActiveXGuid", ((IDtmActiveXInformation)dtm).GetActiveXGuid(FunctionCall(strArg)));
					break;
				case "open":
					{
						Form form = Open(dtm, strArg);
						Print("Open", form != null ? form.Text : "no user interface");
						if (form == null)
						{
							return 1;
						}
						Application.Run(form);
					}
					break;
				case "doc":
					Print("GetDocumentation", ((IDtmDocumentation)dtm).GetDocumentation(FunctionCall(strArg)));
					break;
				case "config":
					Print("Config", dtm.Config(UserInformation(args.Length > 2 ? args[1] : "user", args.Length > 3 ? args[2] : "PlanningEngineer",
						args.Length > 4 ? args[3] : "project")));
					break;
				case "get-parameters":
					Print("GetParameters", ((IDtmParameter)dtm).GetParameters(""));
					break;
				case "set-parameters":
					Print("SetParameters", ((IDtmParameter)dtm).SetParameters("", File.ReadAllText(strArg)));
					break;
				case "invoke":
					Print("InvokeFunctionRequest", dtm.InvokeFunctionRequest(Guid.NewGuid().ToString(), FunctionCall(strArg)));
					break;
				case "channels":
					foreach (IFdtChannel channel in ((IDtmChannel)dtm).GetChannels())
					{
						Print("Channel " + channel.GetChannelPath(), channel.GetChannelParameters("", ""));
					}
					break;
				default:
					Console.Error.WriteLine(_cstrUsage);
					return 2;
			}
			return 0;
		}

		private static void Print(string strWhat, object result)
		{
			Console.WriteLine(strWhat + ": " + result);
		}
	}
}
