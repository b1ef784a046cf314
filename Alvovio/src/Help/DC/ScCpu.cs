/*
 * Gathers CPU details from lscpu and "dmidecode -t 4". OnPreCollect runs both commands, copies
 * recognised lscpu lines into a field row and fills the count, speed and model. dmidecode runs
 * second, so its maximum speed replaces the lscpu MHz when it parses. Run stores the model info,
 * inserts the field row and writes both command records, each marked failed if its command gave no
 * output.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Security;
using Alvovio.Help.DC;
using Alvovio.Diag.Os.Linux;

namespace Alvovio.Help.DC
{
  class ScCpu : MultiThreadCollector
  {
    public override void OnPreCollect()
    {
      CmdLscpu();
      CmdDmidecode();
    }

    public override SdCmdTbl.Status Run()
    {
      SdConsole.WriteLine("Collecting CPU infomation...");
      _CpuModelInfo.Store ( Db );
      // The row was built without a database, so Db is set just before Insert, which throws on a
      // database error.
      _NixCpuInfo.Db = Db;
      _NixCpuInfo.Insert(DbException.Throw.Yes);
      _lscpuExe.Write(Db);
      _dmidecodeExe.Write(Db);
      return SdCmdTbl.Status.OK;
    }

    private void CmdLscpu()
    {
      string[] lines = NixCmd.StringsOut ( _lscpuExe, StringSplitOptions.RemoveEmptyEntries );
      // A null result means no output could be read; the record is marked failed and the default
      // values stay.
      if (lines == null)
      {
        _lscpuExe.Status = NixExeTbl.Status.Failed;
        return;
      }
      foreach (var line in lines)
      {
        // Each lscpu line holds one "name: value" pair split at its first colon; a header line
        // such as "Caches (sum of all):" gives an empty value.
        string[] columns = line.Split(new char[] { ':' }, 2);
        columns[0] = columns[0].Trim();
        columns[1] = columns[1].Trim();
        // The label lookup ignores case, so "Architecture" matches "architecture"; labels not in
        // the list are skipped.
        var r = _Lscpu.Find(p => p.Name.Equals(columns[0], StringComparison.CurrentCultureIgnoreCase));
        if (r != null)
        {
          _NixCpuInfo.AddField(r.Field, columns[1]);
          // "CPU(s): 8" sets the count to 8; a value that does not parse leaves the earlier count.
          if (r.Name == "CPU(s)")
          {
            int result;
            if (int.TryParse(columns[1], out result))
              _CpuModelInfo.Count = result;
          }
          else if (r.Name == "CPU MHz")
          {
            Console.WriteLine("CmdLscpu input: "+columns[1]);
            double result;
            // The fractional part is dropped, so "2394.454" gives 2394.
            if (double.TryParse(columns[1], out result))
              _CpuModelInfo.MHz = (int)result;
          }
        }
      }
    }
    private void CmdDmidecode()
    {
      string[] lines = NixCmd.StringsOut(_dmidecodeExe, StringSplitOptions.RemoveEmptyEntries);
      if (lines == null)
      {
        _dmidecodeExe.Status = NixExeTbl.Status.Failed;
        return;
      }
      bool hasVersion = false;
      bool hasSpeed = false;
      foreach (var line in lines)
      {
        // Only the first Version line and the first Max Speed line are used, and the loop stops
        // once both have been found.
        if (!hasVersion && line.Contains("Version:", StringComparison.OrdinalIgnoreCase))
        {
          SetModel(line);
          hasVersion = true;
        }
        if (!hasSpeed && line.Contains("Max Speed:", StringComparison.OrdinalIgnoreCase))
        {
          SetSpeed(line);
          hasSpeed = true;
        }
        if (hasVersion & hasSpeed)
          break;
      }
    }

    private void SetModel(string s)
    {
      // The model is the trimmed text after the first colon, up to any second colon.
      string[] columns = s.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
      columns[0] = columns[0].Trim();
      columns[1] = columns[1].Trim();
      _CpuModelInfo.Model = columns[1];
    }

    private void SetSpeed(string s)
    {
      string[] columns = s.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
      columns[0] = columns[0].Trim();
      columns[1] = columns[1].Trim();
      int result;
      // Only the first word is parsed, so "Max Speed: 3800 MHz" gives 3800.
      if (int.TryParse(columns[1].Split(new char[] { ' ' })[0], out result))
        _CpuModelInfo.MHz = result;
    }
    /// <summary>
    /// Pairs an lscpu label with the table field its value goes to.
    /// </summary>
    private class CmdOutput
    {
      public string Name { get; private set; }
      public Field Field { get; private set; }

      public CmdOutput(string name, Field field)
      {
        Name = name;
        Field = field;
      }
    }
    /// <summary>
    /// Labels from the left column of lscpu output; each match becomes one field of the CPU row.
    /// </summary>
    private static System.Collections.Generic.List<CmdOutput> _Lscpu = new System.Collections.Generic.List<CmdOutput>()
    {
      new CmdOutput ( "architecture", NixCpuInfo.Architecture_LTH ),
      new CmdOutput ( "CPU op-mode(s)", NixCpuInfo.CpuOperationModes_LTH ),
      new CmdOutput ( "byte order", NixCpuInfo.ByteOrder_LTH ),
      new CmdOutput ( "CPU(s)", NixCpuInfo.CpuCounts_LTH ),
      new CmdOutput ( "Thread(s) per core", NixCpuInfo.ThreadsPerCore_LTH ),
      new CmdOutput ( "Core(s) per socket", NixCpuInfo.CorePerSocket_LTH ),
      new CmdOutput ( "Vendor ID", NixCpuInfo.VenderId_LTH ),
      new CmdOutput ( "CPU MHz", NixCpuInfo.CpuMhz_LTH ),
      new CmdOutput ( "Virtualization type", NixCpuInfo.Virtulization_LTH ),
      new CmdOutput ( "Socket(s)", NixCpuInfo.NumberofSockets_LTH )
    };
    NixExe _lscpuExe = new NixExe("lscpu");
    NixExe _dmidecodeExe = new NixExe("dmidecode", "-t 4");
    /// <summary>
    /// Count, speed and model start at zero and empty, and they stay so for anything the commands
    /// did not supply.
    /// </summary>
    private readonly CpuModelInfo _CpuModelInfo = new CpuModelInfo(0,0,String.Empty);
    private readonly Sql<NixCpuInfo> _NixCpuInfo = new Sql<NixCpuInfo>(null);
  }
}
