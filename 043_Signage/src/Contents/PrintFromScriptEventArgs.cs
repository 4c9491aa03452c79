/*
 * Event data for a print call from a script: its argument strings and a Result flag, false until a
 * handler sets it.
 */
using System;
namespace Signage.Contents
{
    public class PrintFromScriptEventArgs : EventArgs
    {
        #region Constructors

        public PrintFromScriptEventArgs(string[] arguments)
        {
            Arguments = arguments;
            Result = false;
        }

        #endregion Constructors

        #region Properties

        public readonly string[] Arguments;
        
        public bool Result { get; set; }

        #endregion Properties
    }
}
