/*
 * Read-only display wrapper for one workflow event. The event code becomes its enum name and the
 * UTC timestamp is converted to local time once, at construction.
 */
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowEventViewModel
    {
        private readonly string _eventCode;
        private readonly string _userName;
        private readonly string _userDescription;
        private readonly DateTime _eventDateTime;
        private readonly string _comments;

        public WorkflowEventViewModel(WorkflowEventType eventCode, string userName, string userDescription, DateTime eventDateTimeUtc, string comments)
        {
            _eventCode = eventCode.ToString();
            _userName = userName;
            _userDescription = userDescription;
            // ToLocalTime treats a value whose Kind is Unspecified as UTC and returns a Local
            // value unchanged.
            _eventDateTime = eventDateTimeUtc.ToLocalTime();
            _comments = comments;
        }
        
        public string UserName
        {
            get
            {
                var output =  _userName;
                // With description "Editor" and user "ed1" this gives "Editor (ed1)". A null or
                // empty description shows the user name alone.
                if (!string.IsNullOrEmpty(_userDescription))
                {
                    output = $"{_userDescription} ({_userName})";
                }

                return output;
            }
        }

        public DateTime EventDateTime
        {
            get
            {
                return _eventDateTime;
            }
        }

        public string Comments
        {
            get
            {
                return _comments;
            }
        }

        public string EventCode
        {
            get
            {
                return _eventCode;
            }
        }
    }
}
