using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os.Linux;

using Alvovio.Help.Startup;
using Alvovio.Help.Globals;

namespace Alvovio.Help.DC.Startup
{
    public class StartupForLinuxOs : IStartupForOs
    {
        public void BackgroundInit()
        {
            SetArchitecture();
        }

        private void SetArchitecture()
        {
            // uname -m reports the machine hardware name.
            string lExeName = "uname";
            string lArgs = "-m";
            var lCmd = new NixExe(lExeName, lArgs);
            string lExeReturn = NixCmd.StringOut(lCmd);
            lExeReturn = lExeReturn.Trim();
            // Only an exact x86_64 counts as 64-bit; every other answer, including other 64-bit
            // names, is recorded as x86.
            if (lExeReturn == "x86_64")
            {
                BrileRoProperties.Current.Architecture = SdOs.OsArchitecture.x64;
            }
            else
            {
                BrileRoProperties.Current.Architecture = SdOs.OsArchitecture.x86;
            }

        }
    }
}
