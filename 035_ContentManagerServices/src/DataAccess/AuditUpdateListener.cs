/*
 * Writes an audit record for each insert, update and delete of a BaseLevel entity, but only in
 * sessions registered through SetSessionData with diagnostic logging turned on. NHibernate calls
 * the three listener methods. Each one passes the persister, the state arrays and the session to
 * Execute. Execute looks up the user and flag stored for that session, builds a summary text from
 * the property values and saves an AuditEntry through a separate session. The session-data
 * dictionary is shared by every session this listener serves, so a session is audited only between
 * SetSessionData and RemoveSessionData for its id.
 */
using ContentManager.DataModel;
using NHibernate;
using NHibernate.Event;
using NHibernate.Persister.Entity;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.Services.DataAccess
{

    public class AuditUpdateListener : IPostUpdateEventListener, IPostInsertEventListener, IPreDeleteEventListener
    {
        private enum AuditType { Inserted, Updated, Deleted };

        /// <summary>
        /// These are the names left out of the summary text. IsExcludedProperty matches them by
        /// substring, not by equality.
        /// </summary>
        private readonly string[] _ignoredProperties = { "RowVersion", "LogicalRowVersion" };

        /// <summary>
        /// Keyed by NHibernate session id. A session with no entry is never audited, and an entry
        /// stays until RemoveSessionData is called for it.
        /// </summary>
        private IDictionary<Guid, AuditSessionData> _sessionData = new Dictionary<Guid, AuditSessionData>();

        /// <summary>
        /// Holds the user and logging flag stored for one session. Execute reads it on every event
        /// of that session.
        /// </summary>
        public struct AuditSessionData
        {
            public AuditSessionData(User user, bool useDiagnosticLogging)
            {
                DiagnosticLogging = useDiagnosticLogging;
                SessionUser = user;
            }

            public bool DiagnosticLogging;
            public User SessionUser;
        }

        /// <summary>
        /// Replaces any earlier entry for the same id, so calling it twice keeps only the last user
        /// and flag.
        /// </summary>
        public void SetSessionData(Guid sessionId, User sessionUser, bool useDiagnosticLogging)
        {
            var data = new AuditSessionData(sessionUser, useDiagnosticLogging);
            _sessionData[sessionId] = data;
        }

        /// <summary>
        /// An id that was never registered is ignored.
        /// </summary>
        public void RemoveSessionData(Guid sessionId)
        {
            if (_sessionData.ContainsKey(sessionId))
            {
                _sessionData.Remove(sessionId);
            }
        }

        public void OnPostUpdate(PostUpdateEvent @event)
        {
            // Entities that are not BaseLevel pass through without an audit record.
            var entity = @event.Entity as BaseLevel;
            if (entity != null)
            {
                Execute(@event.Persister, @event.State, @event.OldState, @event.Session, entity, AuditType.Updated);
            }
        }

        /// <summary>
        /// Runs the synchronous handler and ignores the token. Any audit save has already happened
        /// when the completed task is returned.
        /// </summary>
        public Task OnPostUpdateAsync(PostUpdateEvent @event, CancellationToken cancellationToken)
        {
            OnPostUpdate(@event);
            return Task.CompletedTask;
        }

        public void OnPostInsert(PostInsertEvent @event)
        {
            var entity = @event.Entity as BaseLevel;
            if (entity != null)
            {
                // Inserts have no old state, so GetNHibernateAuditText lists every property
                // instead of only the dirty ones.
                Execute(@event.Persister, @event.State, null, @event.Session, entity, AuditType.Inserted);
            }
        }

        public Task OnPostInsertAsync(PostInsertEvent @event, CancellationToken cancellationToken)
        {
            OnPostInsert(@event);
            return Task.CompletedTask;
        }

        public bool OnPreDelete(PreDeleteEvent @event)
        {
            var entity = @event.Entity as BaseLevel;
            if (entity == null)
            {
                return false;
            }
            Execute(@event.Persister, @event.DeletedState, null, @event.Session, entity, AuditType.Deleted);
            // Returning false lets NHibernate go on with the delete, since true would veto it. The
            // delete therefore proceeds whether or not an audit record was written.
            return false;
        }
        public Task<bool> OnPreDeleteAsync(PreDeleteEvent @event, CancellationToken cancellationToken)
        {
            return Task.FromResult(OnPreDelete(@event));
        }

        /// <summary>
        /// Turns one state value into audit text. Entity references and collections become
        /// "(Changed)", and null values or values whose text is empty become an empty string. Any
        /// other value gives its ToString text, or "(Changed)" once that text is longer than 50
        /// characters. For example, a 60-character string gives "(Changed)", while the number 42
        /// gives "42".
        /// </summary>
        private static string GetStringValueFromStateArray(object[] stateArray, int position)
        {
            const string changed = "(Changed)";

            var prop = stateArray[position];

            // If the property is another DataModel object, or list of DataModel objects, that means
            // that clearly it's been changed as well.  If that were the case, just return what we
            // defined the constant "changed" earlier to be.
            if ((prop is BaseLevel) ||
                (prop is System.Collections.ICollection))
                return changed;

            // Otherwise, we need to do a little more processing.
            var stateValue = string.Empty;
            if (prop != null && prop.ToString() != string.Empty)
            {
                stateValue = (prop.ToString().Length <= 50) ? prop.ToString() : changed;
            }
            return stateValue;
        }

        private void Execute(IEntityPersister persister, object[] state, object[] oldState, IEventSource eventSession, BaseLevel entity, AuditType auditType)
        {
            // The user and the flag both start empty or off, so for an unregistered session the
            // summary text is never even built.
            User sessionUser = null;
            bool logAuditData = false;
            if (_sessionData.TryGetValue(eventSession.SessionId, out var data))
            {
                sessionUser = data.SessionUser;
                logAuditData = data.DiagnosticLogging;
            }

            // only log audit entries/get nhibernate audit string when we need it
            string nhAudit = string.Empty;
            if (logAuditData)
            {
                nhAudit = GetNHibernateAuditText(persister, state, oldState, eventSession, entity, auditType);

                // The entry is saved through a new session opened with the event session's
                // options, not on the event session itself, which is in the middle of a flush.
                using (var session = eventSession.SessionWithOptions().OpenSession())
                {
                    // insert the audit record
                    var auditEntry = new AuditEntry(sessionUser, entity, nhAudit);
                    session.Save(auditEntry);
                }
            }
        }

        /// <summary>
        /// Builds a summary in the form "Action (Name:value, ...)". For updates, only the indices
        /// that FindDirty reports are listed; inserts and deletes use every property index. For
        /// example, an insert with Name "Lobby", a Parent entity and a RowVersion gives "Created
        /// (Name:Lobby, Parent:(Changed))", because RowVersion is excluded.
        /// </summary>
        private string GetNHibernateAuditText(IEntityPersister persister, object[] state, object[] oldState, IEventSource eventSession, BaseLevel entity, AuditType auditType)
        {
            int[] dirtyProps = null;
            var sb = new StringBuilder();
            if (oldState != null)
            {
                // FindDirty may return null when nothing changed, which the null check below turns
                // into "Updated ()".
                dirtyProps = persister.FindDirty(state, oldState, entity, eventSession);
            }
            else
            {
                // Without an old state there is nothing to compare against, so the indices 0 to
                // n-1 select every property.
                dirtyProps = new int[state.Length];
                for (var i = 0; i < state.Length; i++)
                {
                    dirtyProps[i] = i;
                }
            }

            switch (auditType)
            {
                case AuditType.Deleted:
                    {
                        sb.Append("Deleted (");
                        break;
                    }
                case AuditType.Inserted:
                    {
                        sb.Append("Created (");
                        break;
                    }
                case AuditType.Updated:
                    {
                        sb.Append("Updated (");
                        break;
                    }
            }

            var firstTime = true;
            if (dirtyProps != null)
            {
                // The index i is used both in PropertyNames and in the state array, so both must
                // list properties in the same order.
                foreach (int i in dirtyProps)
                {
                    string propertyName = persister.PropertyNames[i];
                    if (!IsExcludedProperty(propertyName))
                    {
                        // I'm placing the entries WITHOUT the METADATA prefix
                        // to keep the output relatively simple.  We're really only
                        // after the values as we exclude certain properties from
                        // the audit process.   We want the audit display text
                        // to be as SIMPLE as possible, so this eliminates that
                        // extra bit of text because we don't really need it.
                        string stateValue = GetStringValueFromStateArray(state, i);

                        if (stateValue != null)
                        {
                            if (!firstTime)
                            {
                                sb.Append(", ");
                            }

                            firstTime = false;

                            sb.Append(propertyName);
                            sb.Append(":");
                            sb.Append(stateValue);
                        }
                    }
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Test the property name to see if it is excluded from
        /// being logged.  Example inputs: "Parent" and "Active"
        /// 
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private bool IsExcludedProperty(string propertyName)
        {
            // Returns true when the given name occurs anywhere inside an ignored name. So
            // "RowVersion" is excluded, and so is a shorter name such as "Version", and an empty
            // name matches at index 0.
            bool retVal = false;
            for (int i = 0; i < _ignoredProperties.Length; i++)
            {
                if (_ignoredProperties[i].IndexOf(propertyName) >= 0)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
    }
}
