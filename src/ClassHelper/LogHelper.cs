/*
 * Writes an exception's full text, through its ToString, to standard error.
 */
using System;

namespace ClassHelper
{
    public static class LogHelper
    {
        public static void Log(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}
