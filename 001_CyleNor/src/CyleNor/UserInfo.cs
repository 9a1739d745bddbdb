/*
 * Holds a snapshot of the logged-in user: name, user level, login location and time, project name,
 * and administrator and OEM-service flags. Only code inside the assembly can create it, through
 * the internal constructor. Each property returns what was passed there, and nothing in this class
 * changes the values afterwards.
 */
using System;
using CWBaseDefinitions;

namespace CyleNor
{
    public class UserInfo
    {
        #region Data Members

        /// <summary>
        /// These fields are protected, so derived classes can alter what the public properties
        /// return. The two flags below are private and stay as constructed.
        /// </summary>
        protected string m_UserName;
        protected USERLEVEL m_UserLevel;
        protected string m_UserLoginLocation;
        protected DateTime m_UserLoginTime;
        protected string m_UserProjectName;
        private bool _bIsAdministrator;
        private bool _bIsOEMService;

        #endregion

        #region Constructor

        /// <summary>
        /// Arguments are stored as given; no check is made for null strings or unexpected levels.
        /// </summary>
        internal UserInfo(string name, USERLEVEL level, string LoginLocation, DateTime LoginTime, string ProjectName,
            bool bIsAdministrator, bool bIsOemService )
        {
            m_UserName = name;
            m_UserLevel = level;
            m_UserLoginLocation = LoginLocation;
            m_UserLoginTime = LoginTime;
            m_UserProjectName = ProjectName;
            _bIsAdministrator = bIsAdministrator;
            _bIsOEMService = bIsOemService;
        }

        #endregion

        #region Properties

        public string UserName
        {
            get { return m_UserName; }
        }

        public USERLEVEL UserLevel
        {
            get { return m_UserLevel; }
        }

        public string UserLoginLocation
        {
            get { return m_UserLoginLocation; }
        }

        public DateTime UserLoginTime
        {
            get { return m_UserLoginTime; }
        }

        public string UserProjectName
        {
            get { return m_UserProjectName; }
        }

        public bool IsAdministrator
        {
            get{ return _bIsAdministrator; }
        }

        public bool IsOEMService
        {
            get{ return _bIsOEMService; }
        }

        #endregion

    }
}
