/*
 * Declares a value type whose only content is one boolean flag.
 */
using System.ServiceProcess;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;

namespace NorraVel
{
    //http://support.microsoft.com/kb/2520377
    public struct ServiceDelayedAutoStartInfo
    {
        /// <summary>
        /// Defaults to false when the struct is created with default or new.
        /// </summary>
        public bool fDelayedAutostart;
    }
}
