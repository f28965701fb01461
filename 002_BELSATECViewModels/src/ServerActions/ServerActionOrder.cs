/*
 * One order for the server, built fluently: Build takes the ID, and Value, UndoAction and
 * ServerPending each set a field on the same instance and return it for chaining. ServerValue
 * produces the text that ServerActionQueue joins into a batch. NotifyServerStart and
 * NotifyServerStop move the pending counter on the attached IServerPending, and Undo runs the
 * rollback callback when the server rejects the order.
 */
using System;
using System.Text;

namespace BELSATEC.ViewModels.ServerActions
{
    public class ServerActionOrder
    {
        string _serverID;
        object _value;
        System.Action _undoAction;
        IServerPending _serverPending;

        private ServerActionOrder(string serverID)
        {
            _serverID = serverID;
        }

        public static ServerActionOrder Build(string serverID)
        {
            return new ServerActionOrder(serverID);
        }

        public ServerActionOrder Value(object value)
        {
            _value = value;
            return this;
        }

        public ServerActionOrder UndoAction(System.Action action)
        {
            _undoAction = action;
            return this;
        }

        public ServerActionOrder ServerPending(IServerPending serverPending)
        {
            _serverPending = serverPending;
            return this;
        }

        public string ServerID
        {
            get { return _serverID; }
        }

        public string ServerValue
        {
            get
            {
                // With no value, or a value whose ToString is empty, the result is the ID alone.
                // Otherwise the value is escaped and the ID is not: ID "set" and value "a/b" give
                // "set/a\/b".
                string newValue = _serverID;
                if (_value != null)
                {
                    string strValue = _value.ToString();
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        newValue = string.Format("{0}/{1}", _serverID, Escape(strValue));
                    }
                }
                return newValue;
            }
        }

        public void NotifyServerStart()
        {
            if (_serverPending != null)
            {
                // Start and Stop are meant to come in pairs per order, so the object's counter
                // returns to where it was once the order is settled.
                _serverPending.ServerPendingActions++;
            }
        }
        public void NotifyServerStop()
        {
            if (_serverPending != null)
            {
                _serverPending.ServerPendingActions--;
            }
        }

        public void Undo()
        {
            if (_undoAction != null)
            {
                _undoAction();
            }
        }

        private string Escape(string str)
        {
            // Capacity of twice the length covers the worst case, where every character is
            // escaped.
            StringBuilder builder = new StringBuilder(str.Length * 2);
            foreach (char c in str)
            {
                switch (c)
                {
                    // These are the separators: '/' between ID and value, '|' between orders in a
                    // batch, and the backslash itself so escapes stay unambiguous.
                    case '/':
                    case '\\':
                    case '|':
                        builder.Append('\\');
                        break;
                }
                builder.Append(c);
            }

            return builder.ToString();
        }
    }
}
