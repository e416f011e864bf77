using System;

namespace Quabeto
{
    /// <summary>
    /// This exception is thrown when the linker cannot link together a module for some reason.
    /// </summary>
    sealed class LinkerException : System.Exception
    {
        /// <summary>
        /// The three standard exception constructors; the last keeps the underlying failure as
        /// InnerException.
        /// </summary>
        public LinkerException() : base() { }
        public LinkerException(string message) : base(message) { }
        public LinkerException(string message, System.Exception inner) : base(message, inner) { }
    }
}
