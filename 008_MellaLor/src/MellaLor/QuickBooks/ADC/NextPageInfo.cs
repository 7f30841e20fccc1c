/*
 * Holds paging state for a list request: whether another page follows and the index it starts at,
 * defaulting to no next page at zero, with a copy constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace MellaLor.QuickBooks.ADC
{
    public class NextPageInfo
    {
        public bool HasNext { get; set; }
        public uint StartingIndex { get; set; }

        public NextPageInfo()
        {
            HasNext = false;
            StartingIndex = 0;
        }

        public NextPageInfo(bool hasNext, uint nextIndex)
        {
            this.HasNext = hasNext;
            this.StartingIndex = nextIndex;
        }

        public NextPageInfo(NextPageInfo other)
        {
            this.HasNext = other.HasNext;
            this.StartingIndex = other.StartingIndex;
        }
    }
}
