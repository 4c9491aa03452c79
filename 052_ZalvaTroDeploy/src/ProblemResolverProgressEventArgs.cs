/*
 * Event data for resolving one deployment problem: the problem, whether its resolution has
 * executed, and a percentage clamped to 0..100. HasExecuted stays writable after construction.
 */
using ZalvaTro.Deploy.DeploymentProblems;

namespace ZalvaTro.Deploy
{
    public class ProblemResolverProgressEventArgs : System.EventArgs
    {
        private readonly DeploymentProblem _problem;
        private bool _hasExecuted;
        private int _percentComplete;

        public DeploymentProblem Problem
        {
            get { return _problem; }
        }

        public bool HasExecuted
        {
            get { return _hasExecuted; }
            set { _hasExecuted = value; }
        }

        public int PercentComplete
        {
            get { return _percentComplete; }

            // Clamps the value: 101 stores 100 and -20 stores 0.
            set
            {
                _percentComplete = value;
                if (_percentComplete < 0)
                    _percentComplete = 0;

                if (_percentComplete > 100)
                    _percentComplete = 100;
            }
        }

        public ProblemResolverProgressEventArgs(DeploymentProblem problem, bool hasExecuted, int percentComplete)
        {
            _problem = problem;
            _hasExecuted = hasExecuted;
            // Goes through the setter so that the constructor argument is clamped as well.
            PercentComplete = percentComplete;
        }

        /// <summary>
        /// Shorter form that starts at 0 percent.
        /// </summary>
        public ProblemResolverProgressEventArgs(DeploymentProblem problem, bool hasExecuted)
            : this(problem, hasExecuted, 0)
        {
        }
    }
}
