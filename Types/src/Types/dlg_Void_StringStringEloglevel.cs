/*
 * Delegate receiving a sender, message text and an eLogLevel, returning nothing.
 */
using System;
using static Types.Constants_Enums;

namespace Types
{
    public delegate void dlg_Void_StringStringEloglevel(String sender, String msg, eLogLevel logLevel);
}
