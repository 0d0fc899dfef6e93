/*
 * Defines message format, queue exception and message code enums, plus a message header struct
 * laid out field by field in declared order so it can be marshaled to or from native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVETRO.PGBL.OMSDepositStruct
{
    /// <summary>
    /// Format type of message
    /// </summary>
    public enum MessageFormat
    {
        XMLFormat = 0, BinaryFormat, ActiveXFormat
    }

    /// <summary>
    /// Type of MessageQueue 
    /// </summary>
    public enum MessageQueueExceptionType
    {
        MessageQueueException = -1, SystemException = -2
    }

    internal enum PGMessageCode
    {
        /// <summary>
        /// Payment update message
        /// </summary>
        PAYMENT_UPDATE = 13000
    }

    /// <summary>
    /// message header
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct tagMessageHeader
    {
        public Int64 lTimeStamp;
        /// <summary>
        /// Marshaled as a pointer to a null-terminated UTF-16 string, not as inline characters.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sAlphaChar;

        /// <summary>
        /// The enum's underlying type is int, so this field marshals as four bytes.
        /// </summary>
        public PGMessageCode enumMsgCode;

        public Int16 shortErrorCode;
        /// <summary>
        /// Occupies eight inline char slots in the native layout, separate from the Int64
        /// lTimeStamp.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] cTimeStamp1;
        public Int16 shortMessageLength;
        public Int16 shortMarketSegmentId;
    }
}
