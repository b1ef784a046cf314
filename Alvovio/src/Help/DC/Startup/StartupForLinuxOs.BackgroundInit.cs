using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os.Linux;

using Alvovio.Help.Startup;
using Alvovio.Help.Globals;

namespace Alvovio.Help.DC.Startup
{
    public partial class StartupForLinuxOs : IStartupForOs
    {
        public void BackgroundInit()
        {
            SetArchitecture();
        }

        private void SetArchitecture()
        {
            // uname -m reports the machine hardware name.
            string lExeReturn = NixCmd.StringOut(new NixExe("uname", "-m")).Trim();
            // A machine name holding 64 (x86_64, aarch64, ppc64le, ...) counts as 64-bit; every
            // other answer is recorded as x86.
            if (lExeReturn.Contains("64"))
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
