using System;
using System.Windows;
using ZalvaTro.Base;

namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Provides data for a manipulator's continuous movement of a bowl object.
    /// </summary>
    internal class ManipulatorMoveEventArgs : EventArgs
    {
		/// <summary>
		/// Seconds elapsed since the previous tick; every delta here is a velocity times this.
		/// </summary>
		public readonly double TotalTimeDelta;
        public readonly Vector InitialLinearVelocity;
        public readonly double InitialAngularVelocity;

        bool _hasCollision = false;
        Vector _preCollisionLinearDelta;
        Vector _postCollisionLinearVelocity;
        Vector _postCollisionLinearDelta;
        double _preCollisionAngularDelta;
        double _postCollisionAngularVelocity;
        double _postCollisionAngularDelta;


        /// <summary>
        /// Initializes a new instance of the ManipulatorMoveEventArgs class
        /// </summary>
        /// <param name="initialLinearVelocity">The initial linear velocity</param>
        /// <param name="initialAngularVelocity">The initial angular velocity</param>
        /// <param name="totalTimeDelta">The time delta, in seconds, over which this inertial velocity should take effect</param>
        public ManipulatorMoveEventArgs(Vector initialLinearVelocity, double initialAngularVelocity, double totalTimeDelta)
        {
            InitialLinearVelocity = initialLinearVelocity;
            InitialAngularVelocity = initialAngularVelocity;
            TotalTimeDelta = totalTimeDelta;
        }


        /// <summary>
        /// Gets the linear delta if no collisions are reported.
        /// </summary>
        public Vector InitialLinearDelta { get { return InitialLinearVelocity * TotalTimeDelta; } }

        /// <summary>
        /// Gets the angular delta if no collisions are reported.
        /// </summary>
        public double InitialAngularDelta { get { return InitialAngularVelocity * TotalTimeDelta; } }

        /// <summary>
        /// Gets whether a call to ReportCollisionWithBoundary has been made 
        /// </summary>
        public bool HasCollision { get { return _hasCollision; } }

        /// <summary>
        /// Gets the linear distance traveled before the reported collision.
        /// This will be identical to InitialLinearDelta if ReportCollisionWithBoundary
        /// has not been called.
        /// </summary>
        public Vector PreCollisionLinearDelta { get { return _preCollisionLinearDelta; } }

        /// <summary>
        /// Gets the linear velocity after the reported collision.
        /// </summary>
        public Vector PostCollisionLinearVelocity { get { return _postCollisionLinearVelocity; } }

        /// <summary>
        /// Gets the linear distance traveled after the reported collision.
        /// </summary>
        public Vector PostCollisionLinearDelta { get { return _postCollisionLinearDelta; } }

        /// <summary>
        /// Gets the angular distance traveled before the reported collision.
        /// This will be identical to InitialAngularDelta if ReportCollisionWithBoundary
        /// has not been called.
        /// </summary>
        public double PreCollisionAngularDelta { get { return _preCollisionAngularDelta; } }

        /// <summary>
        /// Gets the angular velocity after the reported collision.
        /// </summary>
        public double PostCollisionAngularVelocity { get { return _postCollisionAngularVelocity; } }

        /// <summary>
        /// Gets the angular distance traveled after the reported collision.
        /// </summary>
        public double PostCollisionAngularDelta { get { return _postCollisionAngularDelta; } }


        /// <summary>
        /// Reports a collision that occured while traveling
        /// </summary>
        /// <param name="boundary">
        /// A vector representing the boundary the collision occured with.
        /// The magnitude of this vector may be signficant, it is assumed
        /// that the caller has normalized it in the same reference frame
        /// that InitialLinearVelocity is based in.
        /// </param>
        /// <param name="fraction">
        /// The fraction of the moves time delta that had passed by the time 
        /// of the collision.
        /// </param>
        /// <param name="linearRestitution">
        /// A value between 0 (inclusive) and 1 (inclusive) used to scale the
        /// resulting collision vector and needed to simulate inelastic collisions
        /// (that is collisions that dissipate energy).
        /// </param>
        /// <param name="angularRestitution">
        /// A value between 0 (inclusive) and 1 (inclusive) used to scale the
        /// resulting collision angular velocity and needed to simulate inelastic 
        /// collisions (that is collisions that dissipate energy).
        /// </param>
        public void ReportCollisionWithBoundary(Vector boundary, double fraction, 
            double linearRestitution, double angularRestitution)
        {
            // Only one collision can be reported per event; a second report throws.
            EnsureCollisionNotReportedYet();

            // Clamped to 0..1; angularRestitution is used as passed.
            fraction = Math.Max(0, Math.Min(fraction, 1));
            linearRestitution = Math.Max(0, Math.Min(linearRestitution, 1));

            // Example: velocity (100, 0), a 0.02 s tick and fraction 0.5 give a delta of (1, 0)
            // before the bounce.
            _preCollisionLinearDelta = InitialLinearDelta * fraction;
            _preCollisionAngularDelta = InitialAngularDelta * fraction;

            if (!DoubleUtil.IsZero(linearRestitution))
            {
                // Remaining time after the collision. The velocity below is multiplied by the
                // restitution, so the linear delta after the bounce equals the reflected,
                // scaled velocity times the remaining time. Example: fraction 0.25 and 0.02 s
                // give 0.015 s.
                double postCollisionTime = (1 - fraction) * TotalTimeDelta;

                // The incoming velocity dotted with the half plane defined
                // by the normalized boundary vector is identical to the the velocity
                // reflected across the line defined by the boundary vector.
                // This is because of the wonderful property that for all vectors
                // x, (x . n)y equals (x . y)n, where n is a unit vector.
                Vector boundaryPerpendicular = new Vector(-boundary.Y, boundary.X);
                // The boundary must be non-zero; normalizing a zero vector gives NaN components.
                boundaryPerpendicular.Normalize();
                double dotProductPerpendicularToOriginalVelocity = Vector.Multiply(InitialLinearVelocity, boundaryPerpendicular);
                // Reflection v - 2(v·n)n across the boundary line. Example: boundary (1, 0) gives
                // n = (0, 1), and v = (3, -4) becomes (3, 4).
                _postCollisionLinearVelocity = InitialLinearVelocity - 2 * (dotProductPerpendicularToOriginalVelocity * boundaryPerpendicular);
                _postCollisionLinearVelocity *= linearRestitution;
                _postCollisionLinearDelta = _postCollisionLinearVelocity * postCollisionTime;

                _postCollisionAngularVelocity = InitialAngularVelocity * angularRestitution;
                _postCollisionAngularDelta = _postCollisionAngularVelocity * postCollisionTime;
            }
            else
            {
                // If the linear restitution is zero, we need to stop the object
                _postCollisionLinearVelocity = new Vector(0, 0);
                // Zero linear restitution stops both motions, whatever angularRestitution is.
                _postCollisionLinearDelta = new Vector(0, 0);
                _postCollisionAngularVelocity = 0;
                _postCollisionAngularDelta = 0;
            }

            // Set last, so the manipulator reads post-collision values only after they are all
            // filled in.
            _hasCollision = true;
        }

        #region Private Methods

        void EnsureCollisionNotReportedYet()
        {
            if (_hasCollision)
            {
                throw new InvalidOperationException("Collision was already reported for this event.");
            }
        }

        #endregion
    }
}
