/*
 * Measures a millisecond timeout against Environment.TickCount: a constructor or StartTimer
 * records the start tick and the limit, and IsTimeOut, TimeRemaining and the bool conversion
 * compare the elapsed ticks with that limit.
 */
using System;

namespace Obritor
{
    class MyTimer
    {
        public MyTimer()
        {
            miStartTime = System.Environment.TickCount;
            // With a limit of 0, IsTimeOut is true at once.
            miTimeOut = 0;
        }
        public MyTimer(int iTimeOutMS)
        {
            miStartTime = System.Environment.TickCount;
            miTimeOut = iTimeOutMS;
        }

        public bool IsTimeOut
        {
            get
            {
                int iTime = System.Environment.TickCount;
                // Int subtraction, unchecked by default, keeps the elapsed time right when
                // TickCount wraps.
                return (( iTime - miStartTime) >= miTimeOut);
            }
        }

        public int TimeRemaining
        {
            get
            {
                int iTime = System.Environment.TickCount;
                int iElapsedTime = iTime - miStartTime;

                // Negative once expired: a limit of 500 with 620 elapsed gives -120.
                return (miTimeOut - iElapsedTime);
            }
        }

        public void StartTimer(int iTimeOutMS)
        {
            miStartTime = System.Environment.TickCount;
            miTimeOut = iTimeOutMS;
        }

        public static implicit operator bool(MyTimer mt)
        {
            return mt.IsTimeOut;
        }

        int miStartTime;
        int miTimeOut;
    }
}
