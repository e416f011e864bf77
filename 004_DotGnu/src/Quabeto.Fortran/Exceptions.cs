using System;

namespace Quabeto.Fortran {
    /// <summary>
    /// It should not be possible to throw a user exception from a trustworthy assembly, so any exception must be from an untrustworthy assembly, i.e. a user assembly
    /// </summary>
    public class UserException : SystemException {
        public UserException() { }
        public UserException(string message) : base(message) { }
        public UserException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// This is the base class for Quabeto Fortran run-time library exceptions - these are all trustworthy
    /// </summary>
    public class RuntimeException : SystemException {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class StopException : RuntimeException {
        public StopException() { }
        public StopException(string message) : base(message) { }
        public StopException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A handler for CheckException also catches BoundsException, but not StopException.
    /// </summary>
    public class CheckException : RuntimeException {
        public CheckException() { }
        public CheckException(string message) : base(message) { }
        public CheckException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class BoundsException : CheckException {
        public BoundsException() { }
        public BoundsException(string message) : base(message) { }
        public BoundsException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// This derives from Exception rather than RuntimeException, so a handler for RuntimeException
    /// or SystemException does not catch it.
    /// </summary>
    public class IOLibraryException : Exception {

        public IOLibraryException() { }

    }
}
