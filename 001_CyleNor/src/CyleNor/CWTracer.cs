/*
 * Routes diagnostic text to two outputs: an external trace window reached by COM late binding, and
 * an optional per-instance log file. InitializeComponents reads DebugCfg.xml from the component's
 * data path. From it, it sets the call-stack trace depth, opens the log file with the instance
 * number appended, and fills a per-module level table. Trace, Error, Exception, Assert and Params
 * prefix the text with assembly name and instance number, then hand it to FSDebugTrace. Its static
 * object, name and depth are shared by every CWTracer in the process. ReleaseComponents closes the
 * file; after that, text still reaches the window but not the file.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using System.IO;

using CWBaseDefinitions;

namespace CyleNor
{
    #region CWTracer
    public class CWTracer
    {
        /// <summary>
        /// Static counter shared by all instances. Each InitializeComponents call takes the current
        /// value as its instance id and then increments it, so the first tracer gets "00" and the
        /// next "01".
        /// </summary>
        static int _ID = 0;

        private CWBaseDTM _DTMModule;
        private string _strPrefix;
        /// <summary>
        /// Maps each TRACE_MODULE to its configured level. It is filled only when the config file
        /// has content, so without one every level check returns false.
        /// </summary>
        private Hashtable _TraceLevel;
        private FSDebugTrace _FSDebugTrace;
        /// <summary>
        /// Becomes true once any module is configured with a level above 0; IsEnabled needs it.
        /// </summary>
        private bool _bTraceEnabled = false;
        /// <summary>
        /// Comes from the StackTrace value: 0 turns TraceIn and TraceOut off, and values above 1
        /// also make FSDebugTrace.TraceIn list parameters.
        /// </summary>
        private int _iStackTraceLevel = 0;
        /// <summary>
        /// Stays null unless a LogFile entry is configured and the file could be created; every
        /// write below checks for null first.
        /// </summary>
        private StreamWriter _fLogStream = null;

        /// <summary>
        /// Constructing FSDebugTrace runs its Initialize, which can set the static trace name and
        /// the static COM object used by every static FSDebugTrace call below.
        /// </summary>
        internal CWTracer()
        {
            _TraceLevel = new Hashtable();
            _FSDebugTrace = new FSDebugTrace();
        }

        internal void InitializeComponents(CWBaseDTM DTMModule)
        {
            _DTMModule = DTMModule;

            // The id is padded to two digits, so 3 becomes "03" while 12 stays "12". It goes into
            // both the prefix and the log file name.
            string strAdditionalID = _ID.ToString().PadLeft(2, '0');
            // The prefix has the form "[Name/03]" followed by two spaces and starts every line
            // this tracer writes.
            _strPrefix = "[" + _DTMModule.AssemblyName + "/" + strAdditionalID + "]  ";
            _ID++;

            try
            {
                string filename = _DTMModule.DtmDataPath + "\\" + "DebugCfg.xml";
                string content = CWBaseDefinitions.FileUtils.LoadTextFile(filename);

                // With empty content none of the configuration runs, leaving stack tracing off, no
                // log file and an empty level table.
                if (content != "")
                {
                    XmlSeeker xmlSeeker = new XmlSeeker(content);

                    // StackTrace
                    XmlNode xmlNode = xmlSeeker.SelectSingleNode("//gbd:gbDebug//StackTrace/@value");

                    if (xmlNode != null)
                    {
                        // Convert.ToInt32 throws on non-numeric text. The outer catch then skips
                        // the log file and all module levels, not just this setting.
                        _iStackTraceLevel = System.Convert.ToInt32(xmlNode.InnerText);
                    }

                    // LogFile
                    xmlNode = xmlSeeker.SelectSingleNode("//gbd:gbDebug//LogFile/@filename");
                    if (xmlNode != null)
                    {
                        try
                        {
                            string strFileName = xmlNode.InnerText;

                            // Check for extension marker in filename, after the last folder
                            int iPos = strFileName.IndexOf(".", strFileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

                            // Only the first dot of the file name counts, so "trace.v1.log" with
                            // instance 3 becomes "trace03.v1.log".
                            if (iPos >= 0)
                            {
                                // The search starts after the last separator, at index 0 when
                                // LastIndexOfAny finds none. A bare "trace.log" still splits at
                                // its dot, while a dot in a folder name is ignored.
                                string strName = strFileName.Substring(0, iPos);
                                string strExt = strFileName.Substring(iPos, strFileName.Length - iPos);

                                strFileName = strName + strAdditionalID + strExt;
                            }
                            else
                            {
                                // Without a dot in the file name, the id goes at the end, so
                                // "logs\trace" becomes "logs\trace03".
                                strFileName += strAdditionalID;
                            }

                            // Delete previous log file
                            if (File.Exists(strFileName))
                                File.Delete(strFileName);

                            // Create new log file
                            _fLogStream = File.CreateText(strFileName);
                            // Each WriteLine reaches the file at once instead of waiting for
                            // Close.
                            _fLogStream.AutoFlush = true;
                        }
                        catch (Exception ex)
                        {
                            // A failure deleting or creating the file only traces the exception.
                            // _fLogStream stays null, and the module levels below are still read.
                            Exception(TRACE_MODULE.GENERICBASE, ex);
                        }
                    }

                    // Trace levels
                    AddModuleTraceLevel(TRACE_MODULE.GENERICBASE, "GenericBase", ref xmlSeeker, ref _TraceLevel);
                    // Ten modules are registered, one key each. Hashtable.Add throws on a
                    // duplicate key, so a second InitializeComponents on the same instance fails
                    // at the first module. The outer catch handles that and keeps the earlier
                    // levels.
                    AddModuleTraceLevel(TRACE_MODULE.COMMUNICATION, "Communication", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.DTM1, "DTM1", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.DTM2, "DTM2", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.DTM3, "DTM3", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.DTM4, "DTM4", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.FDT, "FDT", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.SDK, "SDK", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.JOB, "JOB", ref xmlSeeker, ref _TraceLevel);
                    AddModuleTraceLevel(TRACE_MODULE.CHANNEL, "CHANNEL", ref xmlSeeker, ref _TraceLevel);
                }
            }
            catch (Exception ex)
            {
                // _strPrefix is already set here, so the exception line carries this tracer's
                // prefix.
                Exception(TRACE_MODULE.GENERICBASE, ex);
            }
        }

        /// <summary>
        /// Reads the level attribute of the Module element with this name. A missing element still
        /// stores 0, so the module is in the table but never passes a level check, since only
        /// requests above 0 are compared.
        /// </summary>
        private void AddModuleTraceLevel(TRACE_MODULE trcModule, string strConfigName,
                                         ref XmlSeeker xmlSeeker, ref Hashtable htTraceLevel)
        {
            int level = 0;
            XmlNode xmlNode = xmlSeeker.SelectSingleNode("//gbd:gbDebug//Module[@name=\"" + strConfigName + "\"]/@level");
            if (xmlNode != null)
            {
                level = System.Convert.ToInt32(xmlNode.InnerText);
                if (level > 0)
                    _bTraceEnabled = true;
            }

            htTraceLevel.Add(trcModule, level);
        }

        /// <summary>
        /// Treats trcModule as a bit set. Every listed module whose bits overlap it is checked on
        /// its own, and the results are ORed. For example, with COMMUNICATION | JOB passed, JOB
        /// configured at 3 and a request at level 2, the result is true. Bits outside the ten
        /// modules add nothing.
        /// </summary>
        public bool CheckTraceLevel(TRACE_MODULE trcModule, TRACE_LEVEL enTraceLevel)
        {
            bool bCheck = false;

            if ((trcModule & TRACE_MODULE.COMMUNICATION) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.COMMUNICATION, enTraceLevel);

            if ((trcModule & TRACE_MODULE.DTM1) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.DTM1, enTraceLevel);

            if ((trcModule & TRACE_MODULE.DTM2) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.DTM2, enTraceLevel);

            if ((trcModule & TRACE_MODULE.DTM3) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.DTM3, enTraceLevel);

            if ((trcModule & TRACE_MODULE.DTM4) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.DTM4, enTraceLevel);

            if ((trcModule & TRACE_MODULE.FDT) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.FDT, enTraceLevel);

            if ((trcModule & TRACE_MODULE.GENERICBASE) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.GENERICBASE, enTraceLevel);

            if ((trcModule & TRACE_MODULE.SDK) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.SDK, enTraceLevel);

            if ((trcModule & TRACE_MODULE.JOB) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.JOB, enTraceLevel);

            if ((trcModule & TRACE_MODULE.CHANNEL) > 0)
                bCheck |= CheckSingleTraceLevel(TRACE_MODULE.CHANNEL, enTraceLevel);

                return bCheck;
        }

        /// <summary>
        /// Returns false when the module has no entry or the requested level is 0 or lower.
        /// Otherwise it passes when configured &gt;= requested; a module configured at 2 passes
        /// requests at 1 and 2 but not at 3.
        /// </summary>
        private bool CheckSingleTraceLevel(TRACE_MODULE trcModule, TRACE_LEVEL enTraceLevel)
        {
            bool nRetVal = false;

            if (_TraceLevel != null)
            {
                if ((_TraceLevel.Contains(trcModule)) && (enTraceLevel > 0))
                {
                    nRetVal = ((int)_TraceLevel[trcModule] >= (int)enTraceLevel);
                }
            }

            return nRetVal;
        }

        /// <summary>
        /// Closing sets the stream to null, so later writes skip the file. _TraceLevel is kept, so
        /// level checks still work.
        /// </summary>
        internal void ReleaseComponents()
        {
            _DTMModule = null;

            if (_fLogStream != null)
            {
                _fLogStream.Close();
                _fLogStream = null;
            }
        }

        #region proxy

        /// <summary>
        /// FSDebugTrace.TraceIn reads stack frame 2, which from there is the method that called
        /// this proxy. The proxy must be called directly from the method being traced; calling it
        /// through another helper would log the helper's name instead.
        /// </summary>
        public void TraceIn()
        {
            if (_iStackTraceLevel > 0)
                FSDebugTrace.TraceIn(_iStackTraceLevel);
        }

        /// <summary>
        /// Pair each call with a TraceIn: it lowers the shared indentation depth by one, with a
        /// floor of 0.
        /// </summary>
        public void TraceOut()
        {
            if (_iStackTraceLevel > 0)
                FSDebugTrace.TraceOut();
        }

        /// <summary>
        /// The file receives the text with its line breaks. The window receives it with every \r
        /// and \n removed, so multi-line text appears there as one line.
        /// </summary>
        public void Trace(TRACE_MODULE Module, TRACE_LEVEL Level, string strText)
        {
            if (CheckTraceLevel(Module, Level))
            {
                string strLogMessage = _strPrefix + strText;
                
                if (_fLogStream != null)
                {
                    _fLogStream.WriteLine(strLogMessage);
                }

                strLogMessage = strLogMessage.Replace("\n", "");
                strLogMessage = strLogMessage.Replace("\r", "");
                Trace(PROT.PTRACE, strLogMessage);
            }
        }

        /// <summary>
        /// Uses the same level filter as Trace but sends PERROR and keeps line breaks in both
        /// outputs.
        /// </summary>
        public void Error(TRACE_MODULE Module, TRACE_LEVEL Level, string strText)
        {
            if (CheckTraceLevel(Module, Level))
            {
                Trace(PROT.PERROR, _strPrefix + strText);

                if (_fLogStream != null)
                {
                    _fLogStream.WriteLine(_strPrefix + strText);
                }
            }
        }

        /// <summary>
        /// StackFrame(1) is the method that called Exception, so the line reads "Exception caught
        /// in Type::Method: message [source]". No level check is made, so exceptions are written
        /// whatever the configuration says.
        /// </summary>
        public void Exception(TRACE_MODULE Module, System.Exception ex)
        {
            // Get stack frame of the calling method using current stack frame
            StackFrame StFrame = new StackFrame(1);
            System.Reflection.MethodBase MBase = StFrame.GetMethod();

            string sOutText = _strPrefix + "Exception caught in " 
                              + MBase.ReflectedType.Name + "::" + MBase.Name 
                              + ": " + ex.Message 
                              + " [" + ex.Source + "]";

            Trace(PROT.PERROR, sOutText);

            if (_fLogStream != null)
            {
                _fLogStream.WriteLine(sOutText);
            }
        }

        /// <summary>
        /// Writes the extra information as its own line first, then the same exception line as the
        /// shorter overload, to both the window and the file.
        /// </summary>
        public void Exception(TRACE_MODULE Module, string strAdditionalInfo, System.Exception ex)
        {
            // Get stack frame of the calling method using current stack frame
            StackFrame StFrame = new StackFrame(1);
            System.Reflection.MethodBase MBase = StFrame.GetMethod();

            string sOutText = _strPrefix + strAdditionalInfo;

            Trace(PROT.PERROR, _strPrefix + strAdditionalInfo);

            if (_fLogStream != null)
            {
                _fLogStream.WriteLine(sOutText);
            }

            sOutText = _strPrefix + "Exception caught in "
                              + MBase.ReflectedType.Name + "::" + MBase.Name
                              + ": " + ex.Message
                              + " [" + ex.Source + "]";

            Trace(PROT.PERROR, sOutText);

            if (_fLogStream != null)
            {
                _fLogStream.WriteLine(sOutText);
            }
        }

        /// <summary>
        /// The message is written only when bCheck is false.
        /// </summary>
        public void Assert(bool bCheck, string strMessage)
        {
            if (bCheck)
                return;

            // Get stack frame of the calling method using current stack frame
            StackFrame StFrame = new StackFrame(1);
            System.Reflection.MethodBase MBase = StFrame.GetMethod();

            string sOutText = _strPrefix + "Assertion failed in "
                              + MBase.ReflectedType.Name + "::" + MBase.Name
                              + ": " + strMessage;

            Trace(PROT.PERROR, sOutText);

            if (_fLogStream != null)
            {
                // The file receives only strMessage, without the prefix or method name that the
                // window line carries.
                _fLogStream.WriteLine(strMessage);
            }
        }

        public bool IsEnabled
        {
            get
            {
                // TraceIsEnabled becomes true only after a successful send to the window. Before
                // the first trace line this is therefore true only when a log file is open, and it
                // also needs a module level above 0.
                return ((_bTraceEnabled) && (FSDebugTrace.TraceIsEnabled || (_fLogStream != null)));
            }
        }

        /// <summary>
        /// Pairs the values with the calling method's parameter names by position. Called from
        /// Foo(int a, string b) as Params(m, l, 5, "x"), it traces "[a:5] [b:x] ". When the counts
        /// differ, nothing is traced. A null value makes ToString throw, which also suppresses the
        /// line.
        /// </summary>
        public void Params(TRACE_MODULE Module, TRACE_LEVEL Level, params object[] objValues)
        {
            StackFrame StFrame = new StackFrame(1);
            System.Reflection.MethodBase MBase = StFrame.GetMethod();

            System.Reflection.ParameterInfo[] objParameters = MBase.GetParameters();
            string strValues = null;

            if (objValues.Length == objParameters.Length)
            {
                try
                {
                    // The marker stands alone for a method without parameters.
                    strValues = (objValues.Length == 0) ? "[NoParameters]" : "";
                    for (int i = 0; i < objValues.Length; i++)
                        strValues += "[" + objParameters[i].Name + ":" + objValues[i].ToString() + "] ";
                }
                catch
                {
                    strValues = null;
                }
            }

            if (strValues != null)
                this.Trace(Module, Level, strValues);
        }

        /// <summary>
        /// This static overload sends straight to the window with no level check; the level-checked
        /// public methods route through it.
        /// </summary>
        private static void Trace(PROT prot, string strText)
        {
            FSDebugTrace.ShowData(prot, strText);
        }
        #endregion
    }

    #endregion

    #region FSDebugTrace
    /// <summary>
    /// All state is static, so every instance and every CWTracer share one COM object, one name and
    /// one indentation depth.
    /// </summary>
    public class FSDebugTrace
    {
        static private object m_TracObj = null;
        static private System.Type m_TracType;
        static private int m_StackDepth = 0;
        /// <summary>
        /// Set once, by the first instance constructed; it is sent as the first argument of every
        /// ShowData call.
        /// </summary>
        private static String m_Name = "";
        /// <summary>
        /// Set after a successful call into the trace object and cleared by any failure;
        /// CWTracer.IsEnabled reads it.
        /// </summary>
        private static bool _bTraceIsEnabled = false;

        private void Initialize()
        {
            // The name is taken only while still empty. FullName is cut at its first comma, so
            // "Foo, Version=..." gives "Foo".
            if (m_Name.Length == 0)
            {
                string s = this.GetType().Assembly.FullName;
                s = s.Substring(0, s.IndexOf(','));
                this.TraceName = s;
            }

            // Each new instance repeats this check, so a tracer window opened later is picked up
            // by the next FSDebugTrace constructed. If the window is not found, m_TracObj keeps
            // whatever value it had.
            if (!BaseFunctions.FindWindow(null, @"SELBERO Debug Tracer").Equals(new IntPtr(0)))
            {
                try
                {
                    // GetTypeFromProgID returns null for an unregistered ProgID.
                    // CreateInstance(null) then throws, and the catch leaves m_TracObj null, which
                    // silences every static method below.
                    m_TracType = System.Type.GetTypeFromProgID("FSDebugTrace.clsDebugTrace");
                    m_TracObj = Activator.CreateInstance(m_TracType);
                }
                catch
                {
                    m_TracObj = null;
                }
            }
        }

        public FSDebugTrace()
        {
            Initialize();
        }

        public string TraceName
        {
            set
            {
                m_Name = value;
            }
        }

        public static bool TraceIsEnabled
        {
            get
            {
                return _bTraceIsEnabled;
            }
        }

        // FSDebugTrace protocol functions ...
        public static void ShowData(PROT typ, string datastr)
        {
            // Three spaces are prepended to every line sent through ShowData.
            TraceData(typ, "   " + datastr);
        }

        protected static void TraceData(PROT typ, string datastr)
        {
            try
            {
                if (m_TracObj != null)
                {
                    // The line is " [dd] " with the depth padded to two digits, then two spaces
                    // per depth level, then the text. At depth 3 that is " [03] " followed by six
                    // spaces and the text.
                    object[] p = { m_Name, (int)typ, " [" + m_StackDepth.ToString().PadLeft(2, '0') + "] " 
                                 + "".PadLeft(m_StackDepth * 2, ' ') + datastr };

                    m_TracType.InvokeMember("ShowData",
                                            BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic
                                            | BindingFlags.Instance | BindingFlags.DeclaredOnly,
                                            null, m_TracObj, p);
                    if (m_TracObj != null)
                        _bTraceIsEnabled = true;
                }
            }
            catch
            {
                // Any failure drops the object, so nothing more is sent until a newly constructed
                // FSDebugTrace finds the window again.
                m_TracObj = null;
                _bTraceIsEnabled = false;
            }
        }

        // Debug functions for method calls
        public static void TraceIn(int iLevel)
        {
            if (m_TracObj != null)
            {
                try
                {
                    // Frame 0 is this method and frame 1 is CWTracer.TraceIn, so frame 2 is the
                    // method being traced.
                    StackFrame StFrame = new StackFrame(2);
                    System.Reflection.MethodBase MBase = StFrame.GetMethod();
                    TraceData(PROT.PTRACE, "-> " + MBase.ReflectedType.Name + "::" + MBase.Name);

                    // Above level 1, each parameter gets its own line with its name, the owning
                    // method's signature and the method's declaring type.
                    if (iLevel > 1)
                    {
                        System.Reflection.ParameterInfo[] info = MBase.GetParameters();
                        System.Reflection.MemberInfo MInfo;
                        foreach (System.Reflection.ParameterInfo parameterInfo in info)
                        {
                            MInfo = parameterInfo.Member;
                            TraceData(PROT.PTRACE, "Parameter "
                                               + parameterInfo.Name + ":"
                                               + MInfo.ToString() + ":"
                                               + MInfo.ReflectedType.ToString());
                        }
                    }

                    // The depth is raised after the entry lines, so "->" and the parameter lines
                    // sit at the outer depth and everything traced inside is indented one step
                    // further.
                    m_StackDepth++;
                }
                catch
                {
                    // do nothing
                }
            }
        }

        public static void TraceOut()
        {
            if (m_TracObj != null)
            {
                try
                {
                    StackFrame StFrame = new StackFrame(2);

                    // The depth is lowered before the "<-" line so it lines up with its "->". The
                    // floor of 0 stops an unmatched TraceOut from passing a negative width to
                    // PadLeft, which would throw.
                    m_StackDepth--;
                    if (m_StackDepth < 0)
                        m_StackDepth = 0;
                    System.Reflection.MethodBase MBase = StFrame.GetMethod();

                    TraceData(PROT.PTRACE, "<- " + MBase.ReflectedType.Name + "::" + MBase.Name);
                }
                catch
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Uses frame 1, so it must be called directly from the traced method rather than through
        /// CWTracer. Unlike the other overload, it lowers the depth even when no trace object
        /// exists.
        /// </summary>
        public static void TraceOut(TimeMeasure debugtime)
        {
            try
            {
                StackFrame StFrame = new StackFrame(1);
                m_StackDepth--;
                if (m_StackDepth < 0)
                    m_StackDepth = 0;
                System.Reflection.MethodBase MBase = StFrame.GetMethod();
                string sOutText = MBase.ReflectedType.Name + "::" + MBase.Name;
                if (debugtime != null)
                {
                    sOutText = sOutText + " (" + debugtime.ToString() + ")";
                }

                if (m_TracObj != null)
                {
                    TraceData(PROT.PTRACE, "<- " + sOutText);
                }
            }
            catch
            {
                // do nothing
            }
        }

        public static void ShowException(Exception exp)
        {
            try
            {
                StackFrame StFrame = new StackFrame(1);
                System.Reflection.MethodBase MBase = StFrame.GetMethod();
                // Sends "ERROR: " plus the message as PERROR, bypassing ShowData and its
                // three-space indent.
                TraceData(PROT.PERROR, "ERROR: " + exp.Message);
            }
            catch
            {
                // do nothing
            }
        }
    }

    #endregion
}
