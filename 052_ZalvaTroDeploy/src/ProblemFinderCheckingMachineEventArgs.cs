/*
 * Event data naming the machine being checked, an optional name of the content in progress, and a
 * percentage clamped to 0..100.
 */
using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
    public class ProblemFinderCheckingMachineEventArgs : System.EventArgs
    {
        private int _percentComplete;

        public Machine Machine { get; private set; }

        public int PercentComplete
        {
            get { return _percentComplete; }

            // Clamps the value: 150 stores 100 and -1 stores 0.
            set
            {
                _percentComplete = value;
                if (_percentComplete < 0)
                    _percentComplete = 0;

                if (_percentComplete > 100)
                    _percentComplete = 100;
            }
        }

        public string? ContentNameInProgress { get; set; }

        public ProblemFinderCheckingMachineEventArgs(Machine machine, int percentComplete, string? contentName = null)
        {
            Machine = machine;
            // Set through the property so that the passed value is clamped.
            PercentComplete = percentComplete;
            // A null name leaves ContentNameInProgress at its default of null.
            if (contentName != null)
                ContentNameInProgress = contentName;
        }
    }
}
