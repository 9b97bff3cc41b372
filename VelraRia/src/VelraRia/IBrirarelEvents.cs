/*
 * Callback contract through which device events, detection events with an optional image, and
 * device state changes are reported.
 */
using System;

namespace VelraRia
{
    public interface IBrirarelEvents
    {
        void OnEvent(int ADevSDN, int AMsgID, System.DateTime ADateTime, int aDevState = 0, String param = null);
      
        void OnDetectionEvent(int ADevSDN, int AMsgID, System.DateTime ADateTime, String param = null, byte[] image = null);

        void OnState(int ADevSDN, int AState);
    }
}
