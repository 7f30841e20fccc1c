/*
 * Maps busy-status codes to text and back: 0 to 3 become FREE, TENTATIVE, BUSY and OOF, and BUSY
 * (2) is the fallback both ways. The constructor stores the text for its argument, which defaults
 * to 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MellaLor.ExtendedMapi.Helpers.BusyStatus
{
    public class BusyStatusParser
    {
        internal String BusyStatus { get; private set; }

        Dictionary<int, String> _busyStatus = new Dictionary<int, string>()
        {
            {0, "FREE"},
            {1, "TENTATIVE"},
            {2, "BUSY"},
            {3, "OOF"},
        };

        //0 = Free
        //1 = Tentative
        //2 = Busy
        //3 = Out Of Office

        public BusyStatusParser(Int32 busystatus = 2)
        {
            BusyStatus = ParseBusyStatus(busystatus);
        }

        public String ParseBusyStatus(int busystatus)
        {
            // Returns on the first key that matches, so an unknown code such as 7 or -1 falls
            // through to "BUSY".
            foreach (var pair in _busyStatus.Where(pair => busystatus == pair.Key))
            {
                return pair.Value;
            }
            return "BUSY";
        }

        public int StringToIntBusyStatus(String sBusy)
        {
            // Matching is by substring, so "X-BUSY" gives 2, and text with no known word gives 2.
            foreach (var pair in _busyStatus.Where(pair => sBusy.Contains(pair.Value)))
            {
                return pair.Key;
            }
            return 2;
        }
    }
}
