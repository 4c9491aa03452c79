/*
 * Carries optional velocities for a finished input: linear (X, Y), expansion (X, Y) and angular.
 * Each group has a flag that only its own setter turns on. A reader should check the matching Has
 * property before using the values, because unset values stay at 0 and cannot be told apart from a
 * real zero velocity.
 */
using System;

namespace ZalvaTro.Contracts.Gestures
{
    public class InputCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// All three flags default to false, so an instance on which no setter was called reports
        /// no velocity of any kind.
        /// </summary>
        private bool _hasLinearVelocity;
        private double _linearVelocityX;
        private double _linearVelocityY;
        private bool _hasExpansionVelocity;
        private double _expansionVelocityX;
        private double _expansionVelocityY;
        private bool _hasAngularVelocity;
        private double _angularVelocity;

        /// <summary>
        /// Calling this again overwrites both values; the flag stays true because no member ever
        /// clears it.
        /// </summary>
        public void SetLinearVelocity(double velocityX, double velocityY)
        {
            _hasLinearVelocity = true;
            _linearVelocityX = velocityX;
            _linearVelocityY = velocityY;
        }

        public bool HasLinearVelocity
        {
            get { return _hasLinearVelocity; }
        }

        public double LinearVelocityX
        {
            get { return _linearVelocityX; }
        }

        public double LinearVelocityY
        {
            get { return _linearVelocityY; }
        }

        /// <summary>
        /// Works the same way as SetLinearVelocity, but for the expansion group.
        /// </summary>
        public void SetExpansionVelocity(double velocityX, double velocityY)
        {
            _hasExpansionVelocity = true;
            _expansionVelocityX = velocityX;
            _expansionVelocityY = velocityY;
        }

        public bool HasExpansionVelocity
        {
            get { return _hasExpansionVelocity; }
        }

        public double ExpansionVelocityX
        {
            get { return _expansionVelocityX; }
        }

        public double ExpansionVelocityY
        {
            get { return _expansionVelocityY; }
        }

        /// <summary>
        /// Angular velocity is a single value, unlike the two X/Y groups.
        /// </summary>
        public void SetAngularVelocity(double angularVelocity)
        {
            _hasAngularVelocity = true;
            _angularVelocity = angularVelocity;
        }

        public bool HasAngularVelocity
        {
            get { return _hasAngularVelocity; }
        }

        public double AngularVelocity
        {
            get { return _angularVelocity; }
        }
    }
}
