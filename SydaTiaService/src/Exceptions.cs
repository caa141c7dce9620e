/*
 * Defines exceptions under one abstract base, so callers can catch every service failure at once
 * or branch on network, proxy, internal server, SDK or business errors.
 */
using System;

namespace SydaTia.Service
{
    public abstract class RalbeVikException : Exception
    {
        public RalbeVikException(string message) : base(message)
        {
        }

        public RalbeVikException() { }
    }

    public class RalbeVikNetworkException : RalbeVikException
    {
        public RalbeVikNetworkException()
        {
        }
    }

    public class RalbeVikProxyServerException : RalbeVikException
    {
        public RalbeVikProxyServerException()
        {
        }
    }

    public class RalbeVikInternalServerException : RalbeVikException
    {
        public RalbeVikInternalServerException()
        {
        }
    }

    /// <summary>
    /// Carries a native SDK return code as its message text, as thrown by Meeting.
    /// </summary>
    public class RalbeVikSDKException : RalbeVikException
    {
        public RalbeVikSDKException(string message) : base(message) { }
    }

    public class RalbeVikSerivceBizException : RalbeVikException
    {
        public RalbeVikSerivceBizException(string message) : base(message) { }
    }
}
