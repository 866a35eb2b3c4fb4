namespace lanbevo
{
    /// <summary>
    /// Base class that tracks movement between a previous and current position, to provide 
    /// the move arrow.
    /// </summary>
    abstract public class BcMoveTrackerState : BcState
    {
        /// <summary>
        /// Tracks the position the model held at the start of the turn, so the move arrow can run
        /// from there to the current position.
        /// </summary>
        protected BcPosition prevPosition;
        protected bool hideMoveArrow;
        protected bool hasMoved;
        /// <summary>
        /// previous position for calculating relative movement / move arrow 
        /// </summary>
        public BcPosition PrevPosition
        {
            get { return prevPosition; }
            set
            {
                prevPosition = value;
                NotifyPropertyChanged("PrevPosition");
            }
        }
        /// <summary>
        /// set of used when we don't want / need to show the move arrow.
        /// </summary>
        public bool HideMoveArrow
        {
            get { return hideMoveArrow; }
            set
            {
                hideMoveArrow = value;
                NotifyPropertyChanged("HideMoveArrow");
            }
        }
        /// <summary>
        /// represents true if either: 
        ///        - isAlive flag has changed from previous turn
        ///        - position has changed from previous turn.
        /// </summary>
        public bool HasMoved
        {
            get { return hasMoved; }
            set
            {
                if (hasMoved != value)
                {
                    hasMoved = value;
                    NotifyPropertyChanged("HasMoved");
                }
            }
        }
        // convenience access to calculated relative position from the tracked position.
        public BcPosition RelativePrevPosition
        {
            get
            {
                // Gives the previous position as seen from the current position, which is what the
                // arrow is drawn from.
                return prevPosition.CalcRelativePosition(Position);
            }
        }
        protected void ResetTracker()
        {
            // Makes previous equal to current, so no arrow shows until the position changes again.
            prevPosition = Position;
            HasMoved = false;
        }
        protected void CloneTrackerBase(BcMoveTrackerState s)
        {
            CloneBase(s);
            s.hideMoveArrow = hideMoveArrow;
            s.hasMoved = hasMoved;
            s.prevPosition = prevPosition;
        }
        public override bool ResetFromPrevious(BcState prev)
        {
            BcMoveTrackerState bss = prev as BcMoveTrackerState;
            if(bss == null)
            {
                return false;
            }
            // The arrow visibility is copied before the base reset, so it survives into the new
            // turn even though position tracking is recomputed.
            hideMoveArrow = bss.hideMoveArrow;
            base.ResetFromPrevious(prev);
            // The previous turn's current position becomes this turn's starting point for the
            // arrow.
            TrackerFromPrev(bss);
            return true;
        }
        private void calcHasMoved()
        {
            // A move only counts when both ends are on the table. Placing a model on or taking it
            // off the table is not a move.
            HasMoved = Position.onTable && prevPosition.onTable && !Position.Equal(ref prevPosition);
        }
        protected void TrackerFromPrev(BcMoveTrackerState prev)
        {
            if(prev == null)
            {
                return;
            }
            prevPosition = prev.Position;
            calcHasMoved();
        }
        protected override void handlePositionChangedEffect()
        {
            // Crossing between on and off table restarts tracking, so no arrow is drawn from an
            // off-table position.
            if (Position.onTable != prevPosition.onTable)
            {
                ResetTracker();
            }
            calcHasMoved();
            handlePositionChangedEffectTracked();
        }
        protected virtual void handlePositionChangedEffectTracked()
        { }
    }
}
