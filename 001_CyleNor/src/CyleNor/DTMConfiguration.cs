using System;

namespace CyleNor
{
	/// <summary>
	/// This class contains all configuration parameter of a DTM.
	/// </summary>
	public class DTMConfiguration
	{
		/// <summary>
		/// Same values as the defaults of _ContainerGuid and _ContainerProgId below, so the two
		/// must be changed together.
		/// </summary>
		public const string GUICONTAINER7_GUID = "DCC7F374-2488-4936-898F-515F7077C09F";
		public const string GUICONTAINER7_PROGID = "CWGUICONTAINER.GUIContainer7";

		private CWBaseDefinitions.EXPORT _ExportMode = CWBaseDefinitions.EXPORT.NOTHING;

		/// <summary>
		/// Has no setter, so online validation stays on for every configuration.
		/// </summary>
		private bool _bUseOnlineValidationState = true;
		private bool _bTriggerGCOnShutDown = false;

		private string _ContainerProgId = "CWGUICONTAINER.GUIContainer7";
		private string _ContainerGuid = "DCC7F374-2488-4936-898F-515F7077C09F";
		/// <summary>
		/// Default container size in pixels, used until a caller sets other values.
		/// </summary>
		private int _ContainerWidth = 400;
		private int _ContainerHeight = 300;

		public DTMConfiguration()
		{
		}

		#region Properties
		/// <summary>
		/// Get or set DTM Export mode
		/// </summary>
		public CWBaseDefinitions.EXPORT ExportMode
		{
			get
			{
				return _ExportMode;
			}
			set
			{
				_ExportMode = value;
			}
		}
		
        /// <summary>
        /// Gets the online validation state.
        /// </summary>
		public bool OnlineValidationState
		{
			get
			{
                return _bUseOnlineValidationState;
			}
		}
		
        /// <summary>
        /// Gets or sets the TriggerGCOnShutDown flag.
        /// </summary>
		public bool TriggerGCOnShutDown
		{
			get
			{
				return _bTriggerGCOnShutDown;
			}
			set
			{
				_bTriggerGCOnShutDown = value;
			}
		}

		/// <summary>
		/// Returns ContainerProgId
		/// </summary>
		public String ContainerProgId
		{
			get
			{
				return _ContainerProgId;
			}
			set
			{
				_ContainerProgId = value ;
			}
		}

		/// <summary>
		/// Gets ContainerGuid
		/// </summary>
		public String ContainerGuid
		{
			get
			{
				return _ContainerGuid;
			}
			set
			{
				_ContainerGuid = value ;
			}
		}

		/// <summary>
		/// Gets ContainerWidth
		/// </summary>
		public int ContainerWidth
		{
			get
			{
				return _ContainerWidth;
			}
			set
			{
				_ContainerWidth = value;
			}
		}

		/// <summary>
		/// Gets ContainerHeight
		/// </summary>
		public int ContainerHeight
		{
			get
			{
				return _ContainerHeight;
			}
			set
			{
				_ContainerHeight = value;
			}
		}

		#endregion      
	}
}
