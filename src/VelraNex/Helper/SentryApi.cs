/*
 * Passes an exception to the Sentry SDK's static client for reporting.
 */
using Sentry;
using System;

namespace VelraNex.Helper
{
    public static class SentryApi
    {
        public static void SendException(Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }
}
