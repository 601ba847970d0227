/*
 * Turns a TCP error code into a localised text looked up in ResMap, either a message or a help
 * text. Message keys are TCP::Error:: plus the code name. Help keys add ::Help, except that
 * NetUnreachable and HostUnreachable reuse their message keys, so their help equals their message.
 * Codes not listed get null from both methods, which callers must handle.
 */
using Calleno.OpenCNC;
using System;
using TErrorCode = Calleno.OpenCNC.OcApiTCP.TErrorCode;

namespace Calleno.MMICommon.Dipole
{
    public class Error
    {

        public static String ErrorCodeMessage(TErrorCode ErrorCode)
        {
            switch (ErrorCode)
            {
                case TErrorCode.NetUnreachable:
                    return (ResMap.Lookup("TCP::Error::NetUnreachable"));
                case TErrorCode.HostUnreachable:
                    return (ResMap.Lookup("TCP::Error::HostUnreachable"));
                case TErrorCode.ConnectionAborted:
                    return (ResMap.Lookup("TCP::Error::ConnectionAborted"));
                case TErrorCode.ConnectionReset:
                    return (ResMap.Lookup("TCP::Error::ConnectionReset"));
                case TErrorCode.TimeOut:
                    return (ResMap.Lookup("TCP::Error::TimeOut"));
                case TErrorCode.TimeOutDropped:
                    return (ResMap.Lookup("TCP::Error::TimeOutDropped"));
            }
            return null;
        }
        /// <summary>
        /// Same cases as ErrorCodeMessage with different keys, so a code added to one switch needs
        /// adding to the other.
        /// </summary>
        public static String ErrorCodeHelp(TErrorCode ErrorCode)
        {
            switch (ErrorCode)
            {
                case TErrorCode.NetUnreachable:
                    return (ResMap.Lookup("TCP::Error::NetUnreachable"));
                case TErrorCode.HostUnreachable:
                    return (ResMap.Lookup("TCP::Error::HostUnreachable"));
                case TErrorCode.ConnectionAborted:
                    return (ResMap.Lookup("TCP::Error::ConnectionAborted::Help"));
                case TErrorCode.ConnectionReset:
                    return (ResMap.Lookup("TCP::Error::ConnectionReset::Help"));
                case TErrorCode.TimeOut:
                    return (ResMap.Lookup("TCP::Error::TimeOut::Help"));
                case TErrorCode.TimeOutDropped:
                    return (ResMap.Lookup("TCP::Error::TimeOutDropped::Help"));
            }
            return null;
        }
    }

}
