/*
 * Exception raised when resources cannot be found; each constructor passes its message, and
 * optionally an inner cause, to the base exception.
 */
using System;

namespace MellaLor.Utilities.ElvoLix.Resources.Exception
{
    /// <summary>
    /// The base is written as System.Exception because a bare Exception here would resolve to the
    /// enclosing namespace.
    /// </summary>
    public class ResourcesNotFoundException : System.Exception
    {
        public ResourcesNotFoundException()
            : base("Resources Not Found, File may not be present on local drive")
        {

        }

        public ResourcesNotFoundException(string message)
            : base(message)
        {

        }

        public ResourcesNotFoundException(string message, System.Exception inner)
            : base(message, inner)
        {

        }
    }
}
