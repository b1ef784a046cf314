/*
 * Records environment variables for the Linux report and sets the network flag from the DNS
 * domain. OnPreCollect reads all variables once into a list and ignores any error. Run writes one
 * row per variable inside a transaction and keeps the process-scope USERDNSDOMAIN value. It marks
 * the network internal or external from that value before ending the transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Help.DC
{
  public class OsLinuxEnvironment : MultiThreadCollector
  {
    private List<GetLinuxVariables.LinuxVarInfo> list;
    public override void OnPreCollect()
    {
      // The variables are read only on the first call; later calls keep the earlier list.
      if (list == null)
      {
        try
        {
          new GetLinuxVariables().Run(out list);
        }
        catch
        { }
      }
    }
    public override SdCmdTbl.Status Run()
    {
      // One row object is reused: each Write stores its current values, and then the next variable
      // overwrites them.
      OsVar var = new OsVar();
      var.SystemView = SystemView.Bundle;

      Sql.TransactionBegin ( Db );

      string userDnsDomain = "";
      foreach (GetLinuxVariables.LinuxVarInfo item in list)
      {
        var.Name = item.Name;
        var.Value = item.Value;
        switch (item.Type)
        {
          case EnvironmentVariableTarget.Machine:
            var.VarType = OsVarTbl.VarType.Machine;
            break;
          case EnvironmentVariableTarget.Process:
            var.VarType = OsVarTbl.VarType.Process;
            // Only the process-scope USERDNSDOMAIN counts, and the name test ignores case.
            if (item.Name.Equals(@"USERDNSDOMAIN", StringComparison.OrdinalIgnoreCase))
              userDnsDomain = item.Value;
            break;
          case EnvironmentVariableTarget.User:
            var.VarType = OsVarTbl.VarType.User;
            break;
        }
        var.Write ( Db );
      }
      // With no such variable, the empty default leads to "external".
      SetSyvenorNetwork(userDnsDomain);
      Sql.TransactionEnd(Db);
      return SdCmdTbl.Status.OK;
    }

    private void SetSyvenorNetwork(string info)
    {
      string network = "external";
      var lower = info.ToLower(); // this is a robust way to spell normalize
      // Either listed domain may appear anywhere in the value, so longer names that contain it
      // also count as internal.
      if (lower.Contains("corp-one.example") || lower.Contains("corp-two.example"))
        network = "internal";
      OsInfo.Current.SyvenorNetwork = network;
    }
  }

  public class GetLinuxVariables
  {
    public GetLinuxVariables()
    { }
    /// <summary>
    /// Collects User, then Machine, then Process variables into one list; a name set in several
    /// scopes appears once per scope.
    /// </summary>
    public void Run(out List<LinuxVarInfo> list)
    {
      List<LinuxVarInfo> temp = new List<LinuxVarInfo>();

      foreach (DictionaryEntry item in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User))
      {
        LinuxVarInfo var = new LinuxVarInfo();
        var.Name = item.Key.ToString();
        var.Value = item.Value.ToString();
        var.Type = EnvironmentVariableTarget.User;
        temp.Add(var);
      }
      foreach (DictionaryEntry item in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine))
      {
        LinuxVarInfo var = new LinuxVarInfo();
        var.Name = item.Key.ToString();
        var.Value = item.Value.ToString();
        var.Type = EnvironmentVariableTarget.Machine;
        temp.Add(var);
      }
      foreach (DictionaryEntry item in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process))
      {
        LinuxVarInfo var = new LinuxVarInfo();
        var.Name = item.Key.ToString();
        var.Value = item.Value.ToString();
        var.Type = EnvironmentVariableTarget.Process;
        temp.Add(var);
      }
      list = temp;

    }

    /// <summary>
    /// Name, scope and value of one variable.
    /// </summary>
    [Serializable]
    public struct LinuxVarInfo
    {
      public string Name;
      public EnvironmentVariableTarget Type;
      public string Value;
      public LinuxVarInfo(EnvironmentVariableTarget type, string name, string value)
      {
        Type = type;
        Name = name;
        Value = value;
      }
    }

  }
}
