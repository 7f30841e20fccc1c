/*
 * Exception type that carries only a message and derives from InvalidOperationException.
 */
using System;

namespace CyvaVio.Desktop.Agent
{
    public class DeserializationException : InvalidOperationException
    {
        public DeserializationException(String message) : base(message) { }
    }
}
