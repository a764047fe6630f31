using System;
using Android.Views;

namespace DraviNor.Droid
{
    /// <summary>
    /// Turns a horizontal fling into LeftEvent (finger moved to the left) or RightEvent (to the right).
    /// </summary>
    public class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        private const int SwipeThreshold = 100;
        private const int SwipeVelocityThreshold = 100;

        public event Action LeftEvent;
        public event Action RightEvent;

        public override bool OnDown(MotionEvent e)
        {
            return true;
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            if (e1 == null || e2 == null)
                return false;
            float diffX = e2.GetX() - e1.GetX();
            float diffY = e2.GetY() - e1.GetY();
            if (Math.Abs(diffX) <= Math.Abs(diffY) || Math.Abs(diffX) <= SwipeThreshold || Math.Abs(velocityX) <= SwipeVelocityThreshold)
                return false;
            if (diffX < 0)
                LeftEvent?.Invoke();
            else
                RightEvent?.Invoke();
            return true;
        }
    }
}
