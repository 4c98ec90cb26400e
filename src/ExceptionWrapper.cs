using System;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// This class provides helper functions to execute commands and re-raise exceptions
    /// that are thrown on the unmanaged side.
    /// </summary>
    public static class ExceptionWrapperHelper
    {
        /// <summary>
        /// Checks for exceptions inside of the exception wrapper and throws a managed exception if
        /// one is found.
        /// </summary>
        /// <param name="exceptionWrapper">An unmanaged exception wrapper object.</param>
        public static void CheckAndThrowException(IExceptionWrapper exceptionWrapper)
        {
            // An empty message and a null message both count as no error, so the native side
            // signals success by leaving the message empty.
            var exceptionMessage = exceptionWrapper.GetExceptionMessage();
            if (!string.IsNullOrEmpty(exceptionMessage))
            {
                // The message is cleared before throwing so the same error is not raised again by
                // the next call that checks this wrapper.
                exceptionWrapper.CleanExceptionMessage();
                throw new InvalidOperationException(exceptionMessage);
            }
        }

        /// <summary>
        /// Executes the parameter object and then checks for exceptions in the
        /// exception wrapper to throw.
        /// </summary>
        /// <param name="exceptionWrapper">Exception wrapper to check.</param>
        /// <param name="action">Action to execute after which exceptions are checked.</param>
        public static void ExecuteAndRethrowCaughtExceptionIfVoid(IExceptionWrapper exceptionWrapper, Action action)
        {
            // The check runs only after the action returns; an error recorded by an earlier call
            // that was never checked is reported here as if this action had failed.
            action();
            CheckAndThrowException(exceptionWrapper);
        }

        /// <summary>
        /// Executes the parameter object with a return value and then checks for exceptions
        /// in the exception wrapper to throw.
        /// </summary>
        /// <typeparam name="T">Type of the value the parameter action returns.</typeparam>
        /// <param name="exceptionWrapper">Exception wrapper to check.</param>
        /// <param name="action">Action to execute after which exceptions are checked.</param>
        /// <returns>The value returned by the action.</returns>
        public static T ExecuteAndRethrowCaughtExceptionWithReturnType<T>(IExceptionWrapper exceptionWrapper,
            Func<T> action)
        {
            // The value is captured before the check, but it is discarded if an error message is
            // found, because the throw leaves before the return.
            var value = action();
            CheckAndThrowException(exceptionWrapper);
            return value;
        }
    }

    /// <summary>
    /// Wrapper class that implements the IExceptionWrapper interface.
    /// </summary>
    public class ExceptionWrapper : IExceptionWrapper, IDisposable
    {
        /// <summary>
        /// Native handle created in the constructor and freed in Dispose; it is handed to other
        /// native objects, which report their errors through it.
        /// </summary>
        private readonly IntPtr _unmanagedExceptionHandler;
        private bool _disposed = false;

        #region DLL Imports

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IExceptionWrapper_CreateUnmanagedHandler();

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IExceptionWrapper_FreeUnmanagedHandler(IntPtr exceptionWrapper);

        /// <summary>
        /// The string comes back as a BSTR, so the marshaller converts it and frees the native
        /// BSTR.
        /// </summary>
        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string IExceptionWrapper_GetExceptionMessage(IntPtr exceptionWrapper);

        [DllImport("Melmedex.Meshing.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IExceptionWrapper_CleanExceptionMessage(IntPtr exceptionWrapper);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionWrapper"/> class.
        /// </summary>
        public ExceptionWrapper()
        {
            // The handle exists from construction on, so GetExceptionHandler can be passed to
            // native objects before any call is made.
            _unmanagedExceptionHandler = IExceptionWrapper_CreateUnmanagedHandler();
        }

        /// <summary>
        /// Gets the exception message from unmanaged code.
        /// </summary>
        /// <returns>Unmanaged exception message.</returns>
        public string GetExceptionMessage()
        {
            return IExceptionWrapper_GetExceptionMessage(_unmanagedExceptionHandler);
        }

        /// <summary>
        /// Cleans the exceptions from inside the Unmanaged exception wrapper.
        /// </summary>
        public void CleanExceptionMessage()
        {
            IExceptionWrapper_CleanExceptionMessage(_unmanagedExceptionHandler);
        }

        /// <summary>
        /// Gets the unmanaged exception handler.
        /// </summary>
        /// <returns>Pointer to the unmanaged exception wrapper.</returns>
        public IntPtr GetExceptionHandler()
        {
            // This returns the raw handle, not a copy; after Dispose it still returns the same
            // value even though the native handler has been freed.
            return _unmanagedExceptionHandler;
        }

        /// <summary>
        /// Disposes the exception handler.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            try
            {
                // Only an explicit Dispose frees the native handler, and it does so at most once;
                // there is no finalizer in this class.
                if (!_disposed && disposing)
                {
                    IExceptionWrapper_FreeUnmanagedHandler(_unmanagedExceptionHandler);
                }
            }
            catch (Exception) {} //Catch alls are bad. Ignore this exception

            // The wrapper is marked disposed even when freeing threw, so a failed free is never
            // retried.
            _disposed = true;
        }
    }
}
