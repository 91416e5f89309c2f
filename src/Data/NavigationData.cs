using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
    /// <summary>
    /// Contains the criteria for navigating a map
    /// </summary>
    public class NavigationData
    {
        private int _currentPlotId;
        private int _currentPrimaryObserverPlotId;
        private int _navigationId;
        private int _numberOfObservors;
        private int _startingPlotId;

        /// <summary>
        /// Constructor
        /// </summary>
        public NavigationData()
        {
            // Until set, NavigationId and NumberOfObservors read 0, a value their own setters
            // refuse, and IsActive reads false.
            Type = NavigationPattern.Serpentine;

            CurrentPrimaryDirection = Direction.Up;
            CurrentSecondaryDirection = Direction.Right;

            // The starting directions begin equal to the current ones but are separate properties,
            // so changing one pair never moves the other.
            StartingPrimaryDirection = Direction.Up;
            StartingSecondaryDirection = Direction.Right;
        }

        #region Properties
        /// <summary>
        /// Navigation path id from the database.
        /// </summary>
        public int NavigationId
        {
            get { return _navigationId; }
            set
            {
                // The check runs before the store, so a rejected value throws NavigationException
                // and leaves the previous id in place.
                if(value <= 0)
                    throw new NavigationException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));

                _navigationId = value;
            }
        }

        /// <summary>
        /// The type of pattern to traverse the map with
        /// </summary>
        public NavigationPattern Type { get; set; }

        /// <summary>
        /// The number of data collection pieces to navigate with. 
        /// E.g. A plot with center and for subplots is made up of 5 data collection pieces.
        /// </summary>
        public int NumberOfObservors
        {
            get { return _numberOfObservors; }
            set
            {
                // Zero is refused as well as negatives, so the smallest accepted count is 1.
                if (value <= 0)
                    throw new NavigationException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));

                _numberOfObservors = value;
            }
        }

        /// <summary>
        /// The current primary direction to navigate in.
        /// </summary>
        public Direction CurrentPrimaryDirection { get; set; }

        /// <summary>
        /// The current secondary direction to navigate in.
        /// </summary>
        public Direction CurrentSecondaryDirection { get; set; }

        /// <summary>
        /// The current plot location.
        /// </summary>
        public int CurrentPlotId
        {
            get { return _currentPlotId; }
            set
            {
                // Unlike NavigationId, zero is accepted here and only negatives throw.
                if (value < 0)
                    throw new NavigationException(ResourceFetcher.GetResourceString("NegativeNumberError"));

                _currentPlotId = value;
            }
        }

        /// <summary>
        /// The starting plot location.
        /// </summary>
        public int StartingPlotId
        {
            get { return _startingPlotId; }
            set
            {
                // Same rule as CurrentPlotId: 0 and up are accepted, and nothing ties this value
                // to the current plot.
                if (value < 0)
                    throw new NavigationException(ResourceFetcher.GetResourceString("NegativeNumberError"));

                _startingPlotId = value;
            }
        }

        /// <summary>
        /// The current plot location the primary observer is at.
        /// </summary>
        public int CurrentPrimaryObserverPlotId
        {
            get { return _currentPrimaryObserverPlotId; }
            set
            {
                // No check links this to CurrentPlotId or NumberOfObservors, so any non-negative
                // value is stored.
                if (value < 0)
                    throw new NavigationException(ResourceFetcher.GetResourceString("NegativeNumberError"));

                _currentPrimaryObserverPlotId = value;
            }
        }
        
        /// <summary>
        /// The primary direction in which to start navigating in.
        /// </summary>
        public Direction StartingPrimaryDirection { get; set; }

        /// <summary>
        /// The secondary direction in which to start navigating in.
        /// </summary>
        public Direction StartingSecondaryDirection { get; set; }

        /// <summary>
        /// Whether the observer navigation is at, continuing or paused.
        /// </summary>
        public bool IsActive { get; set; }

        #endregion Properties
    }
}
