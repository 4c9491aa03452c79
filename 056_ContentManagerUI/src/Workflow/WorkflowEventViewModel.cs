/*
 * Read-only display record for one workflow event: its code as text, the user, the local time and
 * the comments.
 */
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.Workflow
{
    public class WorkflowEventViewModel
    {
        private readonly string _eventCode;
        private readonly string _userName;
        private readonly string _userDescription;
        private readonly DateTime _eventDateTime;
        private readonly string _comments;

        /// <summary>
        /// Values are stored as given, and no argument is checked for null.
        /// </summary>
        public WorkflowEventViewModel(WorkflowEventType eventCode, string userName, string userDescription, DateTime eventDateTimeUtc, string comments)
        {
            // ToString resource with event code - e.g. WorkflowEventType.SimpleApproved to Workflow_SimpleApproved
            _eventCode = eventCode.ToString();
            _userName = userName;
            _userDescription = userDescription;
            // The given time is treated as UTC and converted once to local time for display.
            _eventDateTime = eventDateTimeUtc.ToLocalTime();
            _comments = comments;
        }

        public string UserName
        {
            get
            {
                // display description when present
                string value = _userName;
                // When a description exists, both values are shown: description "Reviewer" with
                // user "rev1" gives "Reviewer (rev1)". Otherwise the plain user name is returned,
                // which may be null.
                if (!string.IsNullOrEmpty(_userDescription))
                    value = $"{_userDescription} ({_userName})";
                return value;
            }
        }

        public DateTime EventDateTime
        {
            get { return _eventDateTime; }
        }

        public string Comments
        {
            get { return _comments; }
        }

        /// <summary>
        /// Gets the resource string used for the string representation of the workflow event code.
        /// </summary>
        public string EventCode
        {
            get { return _eventCode; }
        }
    }
}
