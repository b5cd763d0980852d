/*
 * Traces an exception, prefixed by the sender's type name, or by nothing when sender is null.
 */
using System;
using System.Diagnostics;

namespace Belvador
{
    public static class RendaDex
    {
        public static void WriteExceptionToLog(object sender, Exception ex)
        {
            Trace.WriteLine(string.Format("{0}: {1}", sender == null ? "" : sender.GetType().Name, ex));
        }
    }
}
