/*
 * Collects the Linux service list and defines the minimal set of OS collectors. ScServices first
 * asks systemctl for all service units and falls back to "service --status-all" only if that call
 * does not succeed. Each command class keeps the raw lines from IsValidCmd and turns them into
 * NixService rows when Services is read, mapping status text to table statuses through its own
 * list of LinuxServiceText entries. Process ids come from the line itself or, for systemd, from a
 * further "systemctl status" call. Run then writes the rows and two grid views in one transaction.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Os.Linux;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os.Linux
{
  public class MinimalOsCollectors : Alvovio.Help.DC.IMinimalOsCollectors
  {
    /// <summary>
    /// A new list of collector instances is built on every read, so each caller gets fresh objects.
    /// </summary>
    public List<MultiThreadCollector> MultiThreadCollectors
    {
      get
      {
        return new List<MultiThreadCollector>
                {
                    new ScMemory(),
                    new OsLinuxEnvironment(),
                    new ScSystemInformation(true),
                    new ScSdSystem(),
                    new ScCpu(),
                    new ScKernelRoute(),
                    new ScNetworkInfo(),
                    new ScInstalledPackages(),
                    new ScLinuxProcesses(),
                    new ScServices(),
                    new ScNixOsSummary()
                };
      }
    }

    /// <summary>
    /// Runs every listed collector, one after another, on one connection to the report.
    /// </summary>
    public void RunCollectors()
    {
      // One database connection serves the whole run and is disposed after the last collector,
      // also when a collector throws.
      using (Db db = Alvovio.Help.Globals.UserSdb.Current.OpenDb())
        foreach (var collector in MultiThreadCollectors)
          collector.Collect(db);
    }
  }
  class CmdService
  {
    /// <summary>
    /// IsValidCmd fills this field and Services reads it, so Services must only be read after
    /// IsValidCmd has returned true.
    /// </summary>
    string[] _output;

    internal bool IsValidCmd(Db db)
    {
      bool isvalid;
      NixExe nCmd = new NixExe("service", "--status-all");
      if (NixCmd.TryStringsOut(out _output, nCmd, StringSplitOptions.RemoveEmptyEntries))
        isvalid = true;
      else
        isvalid = false;

      // The execution record is written whether or not the command succeeded, so the report shows
      // the attempt.
      nCmd.Write(db);
      return isvalid;
    }

    internal List<NixService> Services
    {
      get

      {
        List<NixService> services = new List<NixService>();
        LinuxServiceText res;
        // Lines that contain no known status text, such as headers, give no service.
        foreach (string s in _output)
        {
          if (TryGetServiceText(s, out res))
            services.Add(res.CreateService(s));
        }
        return services;
      }
    }

    bool TryGetServiceText(string s, out LinuxServiceText serviceText)
    {

      // The first entry in list order that the line contains wins, ignoring case, so the order of
      // the list decides when several texts match.
      foreach (LinuxServiceText result in _linuxServiceTexts)
      {
        if (s.Contains(result.Text, StringComparison.OrdinalIgnoreCase))
        {
          serviceText = result;
          return true;
        }
      }
      serviceText = null; // this is to shut the compile up
      return false;

    }

    /// <summary>
    /// Every text but the "[ + ]" and "[ - ]" markers starts with a space so it matches only after the service name.
    /// </summary>
    static readonly List<LinuxServiceText> _linuxServiceTexts = new List<LinuxServiceText>()
    {
      new LinuxServiceTextRunning(" is running", NixServiceTbl.ServiceStatus.Running),
      new LinuxServiceText(" is stopped", NixServiceTbl.ServiceStatus.Stopped),
      new LinuxServiceText(" is not operational", NixServiceTbl.ServiceStatus.NotOperational),
      new LinuxServiceText(" not loaded", NixServiceTbl.ServiceStatus.Disabled),
      new LinuxServiceText(" is disabled", NixServiceTbl.ServiceStatus.Disabled),
      new LinuxServiceText(" is installed", NixServiceTbl.ServiceStatus.Installed),
      // Debian's service prints the status before the name: " [ + ]  cron".
      new LinuxServiceText("[ + ]", NixServiceTbl.ServiceStatus.Running),
      new LinuxServiceText("[ - ]", NixServiceTbl.ServiceStatus.Stopped)
    };

    /// <summary>
    /// Status entry for running services that also pulls the process id out of the line.
    /// </summary>
    internal class LinuxServiceTextRunning : LinuxServiceText
    {
      internal LinuxServiceTextRunning(string text, NixServiceTbl.ServiceStatus serviceStatus) : base(text, serviceStatus) { }

      protected override int GetPid(string s)
      {
        if (!s.Contains("("))
          return 0;

        int pid;
        // Takes the text from the first "(" to the last ")", removes every non-digit and parses
        // the rest. For example, "sshd (pid  1234) is running..." gives "(pid  1234)" and then
        // 1234; an empty or too-large number gives 0.
        return !int.TryParse(Regex.Replace(Regex.Match(s, "[(](.*)[)]").Value, "[^0-9]", string.Empty), out pid) ? 0 : pid;
      }
    }

  }
  /// <summary>
  /// Reads systemd service units: the list-units table is parsed column by column, and for running
  /// units the main process id is looked up separately.
  /// </summary>
  class CmdSystemCtl
  {
    string[] _output;

    internal bool IsValidCmd(Db db)
    {
      bool isvalid;
      // --all adds inactive and not-found units to the loaded ones.
      NixExe nCmd = new NixExe("systemctl", "list-units --type service --all");
      if (NixCmd.TryStringsOut(out _output, nCmd, StringSplitOptions.RemoveEmptyEntries))
        isvalid = true;
      else
        isvalid = false;

      nCmd.Write(db);
      return isvalid;
    }
    internal List<NixService> Services
    {
      get
      {
        List<NixService> services = new List<NixService>();

        // The zero index line is a header
        for (int i = 1; i < _output.Length; i++)
        {
          // if we have encountered the line with LOAD, then we have reached the end of
          // the list. Get out!
          if (_output[i].StartsWith("LOAD"))
            break;

          // Trim removes the padding before each row, so Parse starts at the marker or at the unit
          // name.
          services.Add(CreateNixService(_output[i].Trim()));
        }

        return services;
      }
    }

    /// <summary>
    /// Parse splits the line into name, dashed state and description, and the state picks the
    /// status. The pid is looked up with the full unit name before ".service" is cut from the
    /// stored name.
    /// </summary>
    NixService CreateNixService(string output)
    {
      var serviceName = new StringBuilder();
      var state = new StringBuilder();
      var description = new StringBuilder();
      Parse(output, serviceName, state, description);

      var serviceStatus = GetServiceStatus(state.ToString());
      return new NixService
      {
        Description = description.ToString(),
        ServiceName = serviceName.ToString().Replace(".service", ""),
        ServiceStatus = serviceStatus,
        ProcessId = GetProcessId(serviceName.ToString(), serviceStatus)
      };
    }

    /// <summary>
    /// We want to split the output on whitespace, only when single space, double space is treated as one thing
    /// </summary>
    static void Parse(string output, StringBuilder service, StringBuilder state, StringBuilder description)
    {
      // Counts the runs of spaces seen so far. Run 1 ends the name, runs 2 and 3 separate the
      // load, active and sub columns, and after run 4 every remaining character goes to the
      // description.
      int count = 0;
      bool wasLastCharText = true;
      StringBuilder sb = service;
      // A leading failed-unit marker ("\u25cf", "*" outside UTF-8, or "???" when read in ASCII) is
      // stripped so that it does not become part of the unit name.
      output = output.TrimStart('\u25cf', '*', '?', ' ');
      // For "cron.service   loaded active running   Regular cron" this gives the name
      // "cron.service" and the state "loaded-active-running". The description is "Regular cron"
      // preceded by the spaces that follow the first space of the fourth run.
      foreach (char c in output)
      {
        if (count == 4)
        {
          description.Append(c);
          continue;
        }

        if (c == ' ')
        {
          // Only the first space of a run counts, so several spaces between columns act as one
          // separator.
          if (wasLastCharText)
          {
            if (++count == 1)
            {
              // The first separator only switches the target from name to state, so no dash is
              // added before the state.
              sb = state;
              wasLastCharText = false;
              continue;
            }
            else if (count == 2 || count == 3)
            {
              sb.Append("-");
              wasLastCharText = false;
            }
          }
          continue;
        }
        sb.Append(c);
        wasLastCharText = true;
      }
    }


    /// <summary>
    /// Output status so this can be used for the Nix OS Summary
    /// </summary>
    NixServiceTbl.ServiceStatus GetServiceStatus(string status)
    {
      // This is an exact, case-sensitive match against this class's own list; only ServiceStatus
      // is read, so the running entry's pid logic is not used here.
      foreach (var serviceText in _linuxServiceTexts)
      {
        if (serviceText.Text == status)
          return serviceText.ServiceStatus;
      }
      // should not get here, handle the warning
      return NixServiceTbl.ServiceStatus.Unknown;
    }

    int GetProcessId(string service, NixServiceTbl.ServiceStatus status)
    {
      // Only running units are looked up; everything else, and any failure below, gives -1.
      if (status != NixServiceTbl.ServiceStatus.Running)
        return -1;

      // Here service still carries the ".service" suffix.
      NixExe outputForStatus = new NixExe("systemctl", "status " + service);
      string[] outputLines;
      if (!NixCmd.TryStringsOut(out outputLines, outputForStatus, StringSplitOptions.RemoveEmptyEntries))
        return -1;

      foreach (string line in outputLines)
      {
        if (line.TrimStart().StartsWith("Main PID:"))
        {
          var splits = line.SplitOnWhitespace(StringSplitOptions.RemoveEmptyEntries);
          int pid;
          // For "Main PID: 812 (cron)" the split gives "Main", "PID:", "812" and "(cron)", so the
          // third token is the pid.
          return int.TryParse(splits[2], out pid) ? pid : -1;
        }
      }

      return -1;
    }
    /// <summary>
    /// States in the LOAD-ACTIVE-SUB form that Parse builds; any other combination maps to Unknown.
    /// </summary>
    static readonly List<LinuxServiceText> _linuxServiceTexts = new List<LinuxServiceText>()
    {
      new CmdService.LinuxServiceTextRunning("loaded-active-running", NixServiceTbl.ServiceStatus.Running),
      new LinuxServiceText("loaded-active-exited", NixServiceTbl.ServiceStatus.Stopped),
      new LinuxServiceText("not-found-inactive-dead", NixServiceTbl.ServiceStatus.NotFound),
      new LinuxServiceText("loaded-inactive-dead", NixServiceTbl.ServiceStatus.Installed),
      new LinuxServiceText("loaded-failed-failed", NixServiceTbl.ServiceStatus.Failed)
    };

  }


  /// <summary>
  /// Pairs a status text with the table status it stands for, and builds a NixService from a line
  /// that matched it.
  /// </summary>
  internal class LinuxServiceText
  {
    internal string Text { get; set; }

    internal NixServiceTbl.ServiceStatus ServiceStatus { get; set; }

    internal LinuxServiceText(string text, NixServiceTbl.ServiceStatus serviceStatus)
    {
      Text = text;
      ServiceStatus = serviceStatus;
    }

    /// <summary>
    /// The pid comes from GetPid, which gives 0 unless a subclass overrides it, and the name comes
    /// from GetName.
    /// </summary>
    public NixService CreateService(string s)
    {

      return new NixService()
      {
        ServiceStatus = ServiceStatus,
        ProcessId = GetPid(s),
        ServiceName = GetName(s)
      };
    }

    protected virtual int GetPid(string s)
    {
      return 0;
    }

    /// <summary>
    /// The name is the text before the first status marker in the line. The marker is "(pid" when a
    /// pid is shown, " not " for not loaded lines, " is not " for not operational lines, and " is "
    /// in all other cases. After a leading "[ + ]" status the name is the rest of the line.
    /// </summary>
    string GetName(string s)
    {
      // For "[ + ]  cron" the text after the first "]" is trimmed to "cron".
      if (s.TrimStart().StartsWith("["))
        return s.Substring(s.IndexOf(']') + 1).Trim();
      string search = " is ";
      if (s.Contains("pid", StringComparison.OrdinalIgnoreCase))
        search = " [(]pid";
      else if (s.Contains(" not loaded", StringComparison.OrdinalIgnoreCase))
        search = " not ";
      else if (s.Contains(" is not operational", StringComparison.OrdinalIgnoreCase))
        search = " is not ";

      // The lookahead keeps the marker out of the result. Because ".*" is greedy, the match ends
      // at the last place the marker follows, and no match gives an empty name. For example, "sshd
      // (pid 1234) is running..." gives "sshd".
      return Regex.Match(s, String.Format("^.*(?=({0}))", search)).Value;
    }
  }
}

namespace Alvovio.Diag.Os.Linux
{
  /// <summary>
  /// Service collector: OnPreCollect runs the commands and builds the rows, and Run writes them.
  /// </summary>
  class ScServices : MultiThreadCollector
  {
    List<NixService> _services;

    /// <summary>
    /// If both commands fail, _services stays null, and Run treats that as neither command being
    /// present.
    /// </summary>
    public override void OnPreCollect()
    {
      var cmdsytemctl = new CmdSystemCtl();
      if (cmdsytemctl.IsValidCmd(Db))
      {
        _services = cmdsytemctl.Services;
        return;
      }

      var cmdService = new CmdService();
      if (cmdService.IsValidCmd(Db))
      {
        _services = cmdService.Services;
      }
    }
    public override SdCmdTbl.Status Run()
    {
      SdConsole.WriteLine("Collecting service information...");
      // The transaction is ended on both ways out.
      Sql.TransactionBegin(Db);
      // An empty but non-null list still writes the views and returns OK.
      if (_services != null)
      {
        foreach (var service in _services)
          service.Write(Db);

        WriteView();

        Sql.TransactionEnd(Db);
        return Tables.SdCmdTbl.Status.OK;
      }
      // The same error is written under both view paths that WriteView fills, so each place shows
      // why it has no data.
      var notPresent = new InvalidOperationException("systemctl and service were not present");
      new ExceptionView(notPresent, new ObjectName(this), @"Os_LT\Processes_LT\Services_LT").Write(Db);
      new ExceptionView(notPresent, new ObjectName(this), @"Os_LT\Services_LT").Write(Db);
      notPresent.ReportTo(Db);
      Sql.TransactionEnd(Db);
      return Tables.SdCmdTbl.Status.Fail;

    }
    void WriteView()
    {
      var source = new ObjectName();
      // Both views share one query: the pid, name and status of every stored service, sorted by
      // name.
      var sql = new Sql(Db, NixServiceTbl.ToString());
      sql.AddFields(NixServiceTbl.ProcessId_LTH, NixServiceTbl.ServiceName_LTH, NixServiceTbl.Status_LTHD);
      sql.AddOrderBy(NixServiceTbl.ServiceName_LTH, SqlInst.OrderBy.Ascending);
      new ScGridView(sql, source, @"Os_LT\Processes_LT\Services_LT").Write(Db);
      new ScGridView(sql, source, @"Os_LT\Services_LT").Write(Db);

    }
  }
}
