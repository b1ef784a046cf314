using System;

using Alvovio.Diag.Os.Linux;
using Alvovio.Diag.Framework;

using Alvovio.Help.DC;

namespace Alvovio.Help.DC.Nix.FileSystem
{
	public class LinuxFileSystemUtils : IFileSystem
	{

		/// <summary>
		/// Returns the target of a link, or null when ls reports the path missing or anything
		/// throws.
		/// </summary>
		public static string Link(string link)
		{
			try
			{
                string lsOutput = NixCmd.StringOut(new NixExe("ls", "-l" + new CmdLine(new string[0]).QuoteForCommandLine(link)));

                if (lsOutput.Contains("ls: cannot access") && lsOutput.EndsWith("No such file or directory"))
				{
					return null;  //link is broken
				}

                // A link's line ends in " -> " and its target, absolute or relative.
                if (lsOutput.Contains(" -> "))
				{
					//It's a link, predominantly it should look like /, with the mount point before it.
                    return lsOutput.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
				}
                // With no slash in the output the index is -1, Substring throws, and the catch
                // returns null.
                int lIndex = lsOutput.IndexOf("/", StringComparison.OrdinalIgnoreCase);
                return lsOutput.Substring(lIndex);
			}
            catch { return null; }
		}//public static string Link(string pLink)

        public string GetSymbolicLinkTarget(string path)
        {
            return Link(path);
        }
	}
}
