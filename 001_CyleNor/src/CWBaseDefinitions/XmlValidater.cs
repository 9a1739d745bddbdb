using System;
using System.Xml;
using System.Xml.Schema;

namespace CWBaseDefinitions
{
	public class XmlValidater
	{
        #region enum XC_VALIDATION

        /// <summary>
        /// Flags: ALL equals OUTGOING | INCOMING, and NONE disables both checks.
        /// </summary>
        [Flags]
        public enum XC_VALIDATION
        {
            NONE = 0x0000,
            OUTGOING = 0x0001,
            INCOMING = 0x0002,
            ALL = 0x0003
        }
        #endregion

        #region private data members

        private bool _bIsInitialized = false;
        private XmlSchemaCollection _schemaCollection;
        private string _strSchemaPath;
        private string _strDataPath;
        private XC_VALIDATION _enValidationMode;
        private bool _bValidatingResult;
        #endregion

        #region Constructor and Initialisation
        public XmlValidater()
		{
			// Default wird die Validierung auf "Incoming" gesetzt
			_enValidationMode = XC_VALIDATION.INCOMING;
		}

        /// <summary>
        /// Initialisation besteht darin den angegebenen Pfad auf schliessendes \ zu ueberpruefen
        /// und die einzig benoetigte FDT-Schemadatei zu laden.
        /// </summary>
		public void Initialize(string strSchemaPath, string strDataPath)
		{
			// Trailing backslashes collapse to exactly one; "schemas\\\\" becomes "schemas\\".
			// This runs before the first-call check, so a null path throws on every call.
			strSchemaPath = strSchemaPath.TrimEnd('\\');
			strSchemaPath += "\\"; 

			// Only the first call takes effect; the paths passed in later calls are ignored.
			if (!_bIsInitialized)
			{
				_bIsInitialized = true;
				_strSchemaPath = strSchemaPath;
				_strDataPath = strDataPath;

				_schemaCollection = new XmlSchemaCollection();

				// A missing or unreadable schema is swallowed, and validation then runs against
				// whatever schemas were loaded.
				try 
				{
					AddSchema("x-schema:FDTDataTypesSchema.xml", "FDTDataTypesSchema.xml");
				}
				catch (Exception)
				{
                    // bzw. dann nicht Validieren
                }
			}
		}

		/// <summary>
		/// Valid only after Initialize, which sets the paths and the collection. A schema found in
		/// the data directory is registered under "CommunicationSchema", not under strNameSpace. If
		/// neither file exists, nothing is added.
		/// </summary>
		public void AddSchema(string strNameSpace, string strFileName)
		{
			string strSchemaFile;
			strSchemaFile = _strSchemaPath + strFileName;

			if (System.IO.File.Exists(strSchemaFile))
			{
				// Schemadatei wurde im Schema-Verzeichnis gefunden
				_schemaCollection.Add(strNameSpace, strSchemaFile);
			}
			else
			{
                // Schemadatei wird im Device-Datenverzeichnis gesucht
                strSchemaFile = _strDataPath + "\\" + strFileName;

                if (System.IO.File.Exists(strSchemaFile))
                {
                    // Schemadatei wurde im Device-Datenverzeichnis gefunden
                    _schemaCollection.Add("CommunicationSchema", strSchemaFile);
                }
			}
		}

		public void SetValidationMode(XC_VALIDATION enValidationMode)
		{
			_enValidationMode = enValidationMode;
		}
		#endregion

		#region Validation
		public bool ValidateIncoming()
		{
			// Default mode is INCOMING, so this is true and ValidateOutgoing false until
			// SetValidationMode changes it.
			return ((_enValidationMode & XC_VALIDATION.INCOMING) > 0);
		}

		public bool ValidateOutgoing()
		{
			return ((_enValidationMode & XC_VALIDATION.OUTGOING) > 0);
		}

		/// <summary>
		/// Reads the text as an element fragment. Any validation error or exception, including
		/// malformed XML, gives false. The
		/// result is held in a field, so one instance must not validate on two threads at once.
		/// </summary>
		public bool Validate(string xmlDocument)
		{
            _bValidatingResult = true;

            try
            {

                XmlValidatingReader reader = new XmlValidatingReader(xmlDocument, XmlNodeType.Element, null);
                reader.Schemas.Add(_schemaCollection);
                reader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

                while (reader.Read()) ;
                reader.Close();
            }
            catch
            {
                _bValidatingResult = false; 
            }
            
			return _bValidatingResult;
		}

		#endregion

		#region Callbacks
		/// <summary>
		/// Only errors fail validation; Mono reports elements outside the loaded schemas as warnings.
		/// </summary>
		private void ValidationCallBack(object sender, ValidationEventArgs args)
		{
            // Aktueller Validationsprozess wird als ungültig deklariert.
			if (args.Severity == XmlSeverityType.Error)
				_bValidatingResult = false;
		}
		#endregion
	}
}
