using System;

namespace RalleLinHelper
{

    /// <summary>
    /// The message is prefixed as "RalleLinHelper: name(): message".
    /// </summary>
    internal class RalleLinHelperException : Exception
    {
        public RalleLinHelperException( string functionName, string message )
            : base( "RalleLinHelper: " + functionName + "(): " + message )
        {
        }
    }

}
