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
        /// <summary>
        /// Calls are removed unless the calling code is built with TRACE or DEBUG, and their
        /// arguments are then not evaluated.
        /// </summary>
        [Conditional("TRACE")]
        [Conditional("DEBUG")]
        public static void Log(string msg)
        {
            // Frame 1 is the method that called Log.
            StackTrace _StackTrace = new StackTrace(true);  //true代表需要获得源文件信息，如filename,line,column等 

            string name = String.Format("[{0}.{1}][line:{2}]",
				_StackTrace.GetFrame(1).GetMethod().DeclaringType,
				_StackTrace.GetFrame(1).GetMethod().Name,
				_StackTrace.GetFrame(1).GetFileLineNumber()
				);

            System.Diagnostics.Debug.Write(msg + "\r\n");
            return;
        }

	    [Conditional("TRACE")]
	    [Conditional("DEBUG")]
        public static void Log(object obj)
        {
            AVerDebug.Log(obj.ToString() );
        }

        #endregion

    }
}
