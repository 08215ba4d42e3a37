using System;

namespace Intermec.DataCollection
{
    /// <summary>
    /// Event arguments for a direction event 
    /// </summary>
    public class DirectionEventArgs : EventArgs
    {
        /// <summary>
        /// Direction enumeration Up
        /// </summary>
        public bool MoveUp;

        /// <summary>
        /// Direction enumeration Down
        /// </summary>
        public bool MoveDown;

        /// <summary>
        /// Direction enumeration Left
        /// </summary>
        public bool MoveLeft;

        /// <summary>
        /// Direction enumeration Right
        /// </summary>
        public bool MoveRight;

        /// <summary>
        /// Direction enumeration Forward
        /// </summary>
        public bool MoveForward;

        /// <summary>
        /// Direction enumeration Backward
        /// </summary>
        public bool MoveBackward;

        /// <summary>
        /// Constructor for the DirectionEventArgs class.
        /// </summary>
        /// <param name="iMovement">Bit mask of the movement directions</param>
        public DirectionEventArgs(int iMovement)
        {
            // Each flag tests a single bit, so several can be true at once, and bits above 32 are
            // ignored. A mask of 5 (4 + 1) sets MoveUp and MoveRight only.
            MoveUp = ((iMovement & 4) > 0);
            MoveDown = ((iMovement & 8) > 0);
            // Bit values don't follow field order: Right is 1, Left 2, Up 4, Down 8.
            MoveLeft = ((iMovement & 2) > 0);
            MoveRight = ((iMovement & 1) > 0);
            MoveForward = ((iMovement & 16) > 0);
            MoveBackward = ((iMovement & 32) > 0);
        }


        /// <summary>
        /// Destructor for the DirectionEventArgs class.
        /// </summary>
        ~DirectionEventArgs()
        {
        }
    }
}
