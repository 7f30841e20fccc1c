/*
 * Contact kinds where Both, 3, equals Public | Private as bits.
 */
using System;

namespace MellaLor.Utilities.Services
{
    [Serializable]
    public enum ContactTypes
    {
        Public = 1,
        Private = 2,
        Both = 3
    }
}
