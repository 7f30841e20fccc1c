using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ComUtils
{
    /// <summary>
    /// Collects COM objects obtained in a block and releases them, last first, when the block ends:
    /// using (var scope = new ComScope()) { var x = scope.AddNGo(obj.Child); ... }
    /// </summary>
    public class ComScope : IDisposable
    {
        private readonly Stack<object> _objects = new Stack<object>();

        /// <summary>Registers the object for release and hands it back.</summary>
        public T AddNGo<T>(T comObject)
        {
            if (comObject != null)
                _objects.Push(comObject);
            return comObject;
        }

        public void Dispose()
        {
            while (_objects.Count > 0)
                ComHelper.ReleaseComObj(_objects.Pop());
        }
    }
}
