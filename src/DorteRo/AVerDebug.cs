/*
 * Writes debug text lines through System.Diagnostics.Debug; calls to either Log overload are
 * compiled into callers only when TRACE or DEBUG is defined there.
 */
using System;
using System.Diagnostics;

namespace DorteRo
{
    public class AVerDebug
    {
        #region Member
        protected const int METHOD_MAX_LENGTH = 50;
        #endregion
        #region Static Functions
        [Conditional("TRACE")]
        [Conditional("DEBUG")]
        public static void Log(string msg)
        {
            System.Diagnostics.Debug.Write(msg + "\r\n");
            return;
        }

	    [Conditional("TRACE")]
	    [Conditional("DEBUG")]
        public static void Log(object obj)
        {
            // An exception passed here, as RegistryAdapter does, logs its type, message and stack
            // trace text.
            AVerDebug.Log(obj.ToString() );
        }

        #endregion

    }
}
