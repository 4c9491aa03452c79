/*
 * Event data that pairs a deployment with a progress percentage clamped to 0..100.
 */
using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
    public class MetadataPublisherProgressEventArgs : System.EventArgs
    {
        private int _percentComplete;

        public Deployment Deployment { get; }

        public int PercentComplete
        {
            get { return _percentComplete; }

            // Clamps the value: -5 stores 0, 130 stores 100, and 42 stays 42.
            set
            {
                _percentComplete = value;
                if (_percentComplete < 0)
                    _percentComplete = 0;

                if (_percentComplete > 100)
                    _percentComplete = 100;
            }
        }

        public MetadataPublisherProgressEventArgs(Deployment deployment, int percentComplete)
        {
            Deployment = deployment;
            // Assigned through the property so that the constructor value is clamped too.
            PercentComplete = percentComplete;
        }
    }
}
