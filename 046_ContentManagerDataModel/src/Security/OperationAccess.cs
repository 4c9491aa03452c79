/*
 * Three access states; None is value zero, so it is the default.
 */
using System;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    public enum OperationAccess
    {
        None,
        Allow,
        Deny
    }
}
