using System;

namespace Melmedex.DataInterfaces
{
    /// <summary>
    /// Handle exceptions in the interop layer.
    /// </summary>
    public interface IExceptionWrapper : IDisposable
    {
        string GetExceptionMessage();
        IntPtr GetExceptionHandler();
        void CleanExceptionMessage();
    }
}
