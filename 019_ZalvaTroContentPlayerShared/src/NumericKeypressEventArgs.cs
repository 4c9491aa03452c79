/*
 * Immutable event data carrying one digit; it is set through the constructor and read back through
 * Number.
 */
using System;

namespace ZalvaTro.ContentPlayerShared
{
    public class NumericKeypressEventArgs : EventArgs
    {
        private int _number;

        public int Number
        {
            get { return _number; }
        }

        public NumericKeypressEventArgs(int number)
        {
            _number = number;
        }
    }
}
