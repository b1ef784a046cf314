/*
 * Declares the tables that hold what the collector learns about the operating system, its Linux
 * commands and its run log, plus small row classes that fill them. Each row class keeps its values
 * in properties and has one Write or Store method. That method builds a fresh Sql for its table,
 * adds every column and inserts a single row; nothing is read back here. Enum values are written
 * as their names through ToString, and SdCmd also stores the number. Renaming members therefore
 * changes stored text, and reordering them changes stored numbers.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>The operating system's kinds and architectures.</summary>
    public static class SdOs
    {
        /// <summary>
        /// Written by SdSystem.Write as the member name, so Architecture_LTH holds "x86" or "x64".
        /// </summary>
        public enum OsArchitecture { x86, x64 }

        /// <summary>
        /// Likewise written by name into OsType_LTH: "Windows" or "UnixLinux".
        /// </summary>
        public enum OsType { Windows, UnixLinux }
    }

    /// <summary>One run of a collector and its status.</summary>
    public class SdCmdTbl : Table<SdCmdTbl>
    {
        /// <summary>
        /// SdCmd.Write stores both the name and the position: OK is 0 and Fail is 5 in StatusI. New
        /// members must go at the end so older stored numbers keep their meaning.
        /// </summary>
        public enum Status { OK, SUCCESS, Done, NoError, MissingData, Fail }

        public static readonly Field Source_LTH = F<string>("Source_LTH");
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field Status_LTH = F<string>("Status_LTH");
        /// <summary>
        /// Holds the same status as Status_LTH, as its int value.
        /// </summary>
        public static readonly Field StatusI = F<int>("StatusI");
    }

    /// <summary>
    /// One collector run as an object. Source and Name are fixed at construction; Status is
    /// settable and stays OK, the enum's zero member, until assigned.
    /// </summary>
    public class SdCmd
    {
        public SdCmd(ObjectName source, string name)
        {
            Source = source;
            Name = name;
        }

        public ObjectName Source { get; private set; }
        public string Name { get; private set; }
        public SdCmdTbl.Status Status { get; set; }

        /// <summary>
        /// Source.Name is read here, so a null Source throws before anything is inserted.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<SdCmdTbl>(db);
            sql.AddField(SdCmdTbl.Source_LTH, Source.Name);
            sql.AddField(SdCmdTbl.Name_LTH, Name);
            sql.AddField(SdCmdTbl.Status_LTH, Status.ToString());
            sql.AddField(SdCmdTbl.StatusI, (int)Status);
            sql.Insert();
        }
    }

    /// <summary>The collector's log: the begin and end of steps, dropped commands, exceptions.</summary>
    public class SdCmdLogTbl : Table<SdCmdLogTbl>
    {
        /// <summary>
        /// SdCmdLog.Write stores the member name, such as "BEGIN" or "CmdDrop", in EntryType_LTH.
        /// </summary>
        public enum EntryType { BEGIN, END, CmdDrop, Exception }

        public static readonly Field Source_LTH = F<string>("Source_LTH");
        public static readonly Field EntryType_LTH = F<string>("EntryType_LTH");
        public static readonly Field Message_LTH = F<string>("Message_LTH");
        public static readonly Field Time_LTH = F<DateTime>("Time_LTH");
    }

    /// <summary>
    /// A log entry: source, entry kind and message are fixed at construction; no time is held until
    /// Write.
    /// </summary>
    public class SdCmdLog
    {
        public SdCmdLog(ObjectName source, SdCmdLogTbl.EntryType type, string message)
        {
            Source = source;
            Type = type;
            Message = message;
        }

        public ObjectName Source { get; private set; }
        public SdCmdLogTbl.EntryType Type { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Time_LTH takes DateTime.Now when Write runs, in local time, not when the entry was
        /// built. Writing one entry twice gives two rows with different times.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<SdCmdLogTbl>(db);
            sql.AddField(SdCmdLogTbl.Source_LTH, Source.Name);
            sql.AddField(SdCmdLogTbl.EntryType_LTH, Type.ToString());
            sql.AddField(SdCmdLogTbl.Message_LTH, Message);
            sql.AddField(SdCmdLogTbl.Time_LTH, DateTime.Now);
            sql.Insert();
        }
    }

    /// <summary>Each Linux command the collector ran, with its output and status.</summary>
    public class NixExeTbl : Table<NixExeTbl>
    {
        public enum Status { NOT_STARTED, NoError, Failed, ExecutableFailed, Nostrings, Error }

        public static readonly Field Exe_LTH = F<string>("Exe_LTH");
        public static readonly Field Args_LTH = F<string>("Args_LTH");
        /// <summary>
        /// The exit code is an int column, while output and error text are kept in two separate
        /// text columns.
        /// </summary>
        public static readonly Field ExitCode_LTH = F<int>("ExitCode_LTH");
        public static readonly Field Status_LTH = F<string>("Status_LTH");
        public static readonly Field Output_LTH = F<string>("Output_LTH");
        public static readonly Field Error_LTH = F<string>("Error_LTH");
    }

    public class NixServiceTbl : Table<NixServiceTbl>
    {
        /// <summary>
        /// NixService.Write stores the member name in Status_LTHD, for example "Running" or
        /// "NotFound"; Unknown is the zero member and so the default.
        /// </summary>
        public enum ServiceStatus { Unknown, Running, Stopped, NotOperational, Disabled, Installed, NotFound, Failed }

        public static readonly Field ServiceName_LTH = F<string>("ServiceName_LTH");
        public static readonly Field Description_LTH = F<string>("Description_LTH");
        public static readonly Field ProcessId_LTH = F<int>("ProcessId_LTH");
        public static readonly Field Status_LTHD = F<string>("Status_LTHD");
    }

    /// <summary>
    /// A service to be written. Every property is settable, and unset ones go in as their defaults:
    /// null text, ProcessId 0 and status Unknown.
    /// </summary>
    public class NixService
    {
        public string ServiceName { get; set; }
        public string Description { get; set; }
        public NixServiceTbl.ServiceStatus ServiceStatus { get; set; }
        public int ProcessId { get; set; }

        /// <summary>
        /// Inserts all four properties, with the status written by name into the text column
        /// Status_LTHD.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<NixServiceTbl>(db);
            sql.AddField(NixServiceTbl.ServiceName_LTH, ServiceName);
            sql.AddField(NixServiceTbl.Description_LTH, Description);
            sql.AddField(NixServiceTbl.ProcessId_LTH, ProcessId);
            sql.AddField(NixServiceTbl.Status_LTHD, ServiceStatus.ToString());
            sql.Insert();
        }
    }

    /// <summary>The lscpu values.</summary>
    public class NixCpuInfo : Table<NixCpuInfo>
    {
        /// <summary>
        /// Every lscpu value is a text column, counts and MHz included, so sorting or comparing
        /// them works on strings: "16" sorts before "8".
        /// </summary>
        public static readonly Field Architecture_LTH = F<string>("Architecture_LTH");
        public static readonly Field CpuOperationModes_LTH = F<string>("CpuOperationModes_LTH");
        public static readonly Field ByteOrder_LTH = F<string>("ByteOrder_LTH");
        public static readonly Field CpuCounts_LTH = F<string>("CpuCounts_LTH");
        public static readonly Field ThreadsPerCore_LTH = F<string>("ThreadsPerCore_LTH");
        public static readonly Field CorePerSocket_LTH = F<string>("CorePerSocket_LTH");
        public static readonly Field VenderId_LTH = F<string>("VenderId_LTH");
        public static readonly Field CpuMhz_LTH = F<string>("CpuMhz_LTH");
        public static readonly Field Virtulization_LTH = F<string>("Virtulization_LTH");
        public static readonly Field NumberofSockets_LTH = F<string>("NumberofSockets_LTH");
    }

    /// <summary>The processor's model, speed and count.</summary>
    public class CpuModelInfo : Table<CpuModelInfo>
    {
        public static readonly Field Model_LTH = F<string>("Model_LTH");
        public static readonly Field MHz_LTH = F<int>("MHz_LTH");
        public static readonly Field Count_LTH = F<int>("Count_LTH");

        /// <summary>
        /// Arguments come as count, MHz, model, the reverse of the column order Store uses. Both
        /// ints are easy to swap, so callers must keep this order.
        /// </summary>
        public CpuModelInfo(int count, int mhz, string model)
        {
            Count = count;
            MHz = mhz;
            Model = model;
        }

        /// <summary>
        /// The properties stay settable after construction, and Store writes whatever they hold at
        /// that moment.
        /// </summary>
        public int Count { get; set; }
        public int MHz { get; set; }
        public string Model { get; set; }

        /// <summary>
        /// Inserts one row with model, MHz and count; MHz and Count go to int columns.
        /// </summary>
        public void Store(Db db)
        {
            var sql = new Sql<CpuModelInfo>(db);
            sql.AddField(Model_LTH, Model);
            sql.AddField(MHz_LTH, MHz);
            sql.AddField(Count_LTH, Count);
            sql.Insert();
        }
    }

    /// <summary>
    /// Package size is a long, while version, release and install time are text, so the install
    /// time is kept as given and not as a DateTime.
    /// </summary>
    public class NixInstalledPkg : Table<NixInstalledPkg>
    {
        public static readonly Field PkgName_LTH = F<string>("PkgName_LTH");
        public static readonly Field PkgVersion_LTH = F<string>("PkgVersion_LTH");
        public static readonly Field PkgRelease_LTH = F<string>("PkgRelease_LTH");
        public static readonly Field PkgSize_LTH = F<long>("PkgSize_LTH");
        public static readonly Field PkgInstallTime_LTH = F<string>("PkgInstallTime_LTH");
    }

    /// <summary>
    /// Every route column is text, metric, flags and the ref and use counts included.
    /// </summary>
    public class NixKernelRoute : Table<NixKernelRoute>
    {
        public static readonly Field Destination_LTH = F<string>("Destination_LTH");
        public static readonly Field Gateway_LTH = F<string>("Gateway_LTH");
        public static readonly Field Genmask_LTH = F<string>("Genmask_LTH");
        public static readonly Field Flags_LTH = F<string>("Flags_LTH");
        public static readonly Field Metric_LTH = F<string>("Metric_LTH");
        public static readonly Field Ref_LTH = F<string>("Ref_LTH");
        public static readonly Field Use_LTH = F<string>("Use_LTH");
        public static readonly Field Interface_LTH = F<string>("Interface_LTH");
    }

    /// <summary>
    /// UID, PID, PPID and priority are int columns; nice value, VSZ, RSS, state, terminal and CPU
    /// time stay as text.
    /// </summary>
    public class NixProcesses : Table<NixProcesses>
    {
        public static readonly Field ProcessFlags_LTH = F<string>("ProcessFlags_LTH");
        public static readonly Field UID_LTH = F<int>("UID_LTH");
        public static readonly Field PID_LTH = F<int>("PID_LTH");
        public static readonly Field PPID_LTH = F<int>("PPID_LTH");
        public static readonly Field Priority_LTH = F<int>("Priority_LTH");
        public static readonly Field NiceValue_LTH = F<string>("NiceValue_LTH");
        public static readonly Field VSZ_LTH = F<string>("VSZ_LTH");
        public static readonly Field RSS_LTH = F<string>("RSS_LTH");
        public static readonly Field WChan_LTH = F<string>("WChan_LTH");
        public static readonly Field Status_LTH = F<string>("Status_LTH");
        public static readonly Field Tty_LTH = F<string>("Tty_LTH");
        public static readonly Field CpuTime_LTH = F<string>("CpuTime_LTH");
        public static readonly Field Command_LTH = F<string>("Command_LTH");
    }

    /// <summary>The IP addresses of the network interfaces.</summary>
    public class NicIpTbl : Table<NicIpTbl>
    {
        /// <summary>
        /// With [Flags], DHCP 1 and Static 2 can be combined: TypeI can hold both as 3, and .NET
        /// renders 3 by name as "DHCP, Static".
        /// </summary>
        [Flags]
        public enum Type { DHCP = 1, Static = 2 }

        public static readonly Field Address_LTH = F<string>("Address_LTH");
        public static readonly Field AddressFamily_LTH = F<string>("AddressFamily_LTH");
        public static readonly Field Type_LTH = F<string>("Type_LTH");
        public static readonly Field TypeI = F<int>("TypeI");
    }

    /// <summary>Environment variables.</summary>
    public class OsVarTbl : Table<OsVarTbl>
    {
        /// <summary>
        /// OsVar.Write stores the member name: "Machine", "Process" or "User".
        /// </summary>
        public enum VarType { Machine, Process, User }

        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field Value_LTH = F<string>("Value_LTH");
        public static readonly Field VarType_LTH = F<string>("VarType_LTH");
        public static readonly Field SystemView_LTH = F<string>("SystemView_LTH");
    }

    /// <summary>
    /// An environment variable to be written. Write stores name, value, kind and the SystemView's
    /// ToString, all as text.
    /// </summary>
    public class OsVar
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public OsVarTbl.VarType VarType { get; set; }
        public SystemView SystemView { get; set; }

        public void Write(Db db)
        {
            var sql = new Sql<OsVarTbl>(db);
            sql.AddField(OsVarTbl.Name_LTH, Name);
            sql.AddField(OsVarTbl.Value_LTH, Value);
            sql.AddField(OsVarTbl.VarType_LTH, VarType.ToString());
            sql.AddField(OsVarTbl.SystemView_LTH, SystemView.ToString());
            sql.Insert();
        }
    }

    /// <summary>The operating system: name, platform, version and architecture.</summary>
    public class SdSystem : Table<SdSystem>
    {
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field ProductName_LTH = F<string>("ProductName_LTH");
        public static readonly Field Platform_LTH = F<string>("Platform_LTH");
        public static readonly Field ServicePack_LTH = F<string>("ServicePack_LTH");
        public static readonly Field VersionString_LTH = F<string>("VersionString_LTH");
        public static readonly Field Architecture_LTH = F<string>("Architecture_LTH");
        public static readonly Field OsType_LTH = F<string>("OsType_LTH");

        /// <summary>
        /// Platform is the .NET PlatformID, written by name, such as "Win32NT" or "Unix".
        /// </summary>
        public PlatformID Platform { get; set; }
        public string ServicePack { get; set; }
        public string VersionString { get; set; }
        public SdOs.OsArchitecture Architecture { get; set; }
        /// <summary>The processor's architecture, which is the system's.</summary>
        public SdOs.OsArchitecture Processor { get { return Architecture; } }
        public string Name { get; set; }
        public string ProductName { get; set; }
        public SdOs.OsType OsType { get; set; }

        /// <summary>
        /// Inserts seven columns; Processor is not written, as it only reads back Architecture.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<SdSystem>(db);
            sql.AddField(Name_LTH, Name);
            sql.AddField(ProductName_LTH, ProductName);
            sql.AddField(Platform_LTH, Platform.ToString());
            sql.AddField(ServicePack_LTH, ServicePack);
            sql.AddField(VersionString_LTH, VersionString);
            sql.AddField(Architecture_LTH, Architecture.ToString());
            sql.AddField(OsType_LTH, OsType.ToString());
            sql.Insert();
        }
    }

    /// <summary>A product variable: a named value under a lookup name.</summary>
    public class SdProdVarTbl : Table<SdProdVarTbl>
    {
        /// <summary>
        /// Value is always stored as text, and ValueType_LTH records "String" or "Number" beside
        /// it, the member's name.
        /// </summary>
        public enum ValueType { String, Number }

        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field LookupName_LTH = F<string>("LookupName_LTH");
        public static readonly Field ValueType_LTH = F<string>("ValueType_LTH");
        public static readonly Field Value_LTH = F<string>("Value_LTH");
    }

    /// <summary>
    /// A product variable fixed at construction; nothing can change it before Write.
    /// </summary>
    public class SdProdVar
    {
        public SdProdVar(string name, string lookupName, SdProdVarTbl.ValueType type, string value)
        {
            Name = name;
            LookupName = lookupName;
            Type = type;
            Value = value;
        }

        public string Name { get; private set; }
        public string LookupName { get; private set; }
        public SdProdVarTbl.ValueType Type { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// Inserts the four values, with the type written by name.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<SdProdVarTbl>(db);
            sql.AddField(SdProdVarTbl.Name_LTH, Name);
            sql.AddField(SdProdVarTbl.LookupName_LTH, LookupName);
            sql.AddField(SdProdVarTbl.ValueType_LTH, Type.ToString());
            sql.AddField(SdProdVarTbl.Value_LTH, Value);
            sql.Insert();
        }
    }

    /// <summary>One output line of a scripted command.</summary>
    public class NixParsed : Table<NixParsed>
    {
        /// <summary>
        /// CmdUID is a text column, not a number.
        /// </summary>
        public static readonly Field CmdUID_LTH = F<string>("CmdUID_LTH");
        public static readonly Field CmdName_LTH = F<string>("CmdName_LTH");
        public static readonly Field Cmd_LTH = F<string>("Cmd_LTH");
        public static readonly Field Args_LTH = F<string>("Args_LTH");
        /// <summary>
        /// RowNumber is an int column, so the lines of one command sort numerically by it and not
        /// as text.
        /// </summary>
        public static readonly Field RowNumber_LTH = F<int>("RowNumber_LTH");
        public static readonly Field DataLine_LTH = F<string>("DataLine_LTH");

        public string CmdUID { get; set; }
        public string CmdName { get; set; }
        public string Cmd { get; set; }
        public string Args { get; set; }
        public int RowNumber { get; set; }
        public string DataLine { get; set; }

        /// <summary>
        /// Inserts all six properties as given; RowNumber is not computed here, so callers must set
        /// it.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<NixParsed>(db);
            sql.AddField(CmdUID_LTH, CmdUID);
            sql.AddField(CmdName_LTH, CmdName);
            sql.AddField(Cmd_LTH, Cmd);
            sql.AddField(Args_LTH, Args);
            sql.AddField(RowNumber_LTH, RowNumber);
            sql.AddField(DataLine_LTH, DataLine);
            sql.Insert();
        }
    }

    /// <summary>The mounted filesystems.</summary>
    public class NixFilesystemTbl : Table<NixFilesystemTbl>
    {
        public static readonly Field Device_LTH = F<string>("Device_LTH");
        public static readonly Field MountPoint_LTH = F<string>("MountPoint_LTH");
        public static readonly Field FilesystemType_LTH = F<string>("FilesystemType_LTH");
        public static readonly Field Options_LTH = F<string>("Options_LTH");
    }

    /// <summary>
    /// A mount entry to be written; all four values are plain text, with the options kept as one
    /// string.
    /// </summary>
    public class NixFilesystem
    {
        public string Device { get; set; }
        public string MountPoint { get; set; }
        public string FilesystemType { get; set; }
        public string Options { get; set; }

        /// <summary>
        /// Inserts one row; nothing checks for an existing row with the same mount point.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<NixFilesystemTbl>(db);
            sql.AddField(NixFilesystemTbl.Device_LTH, Device);
            sql.AddField(NixFilesystemTbl.MountPoint_LTH, MountPoint);
            sql.AddField(NixFilesystemTbl.FilesystemType_LTH, FilesystemType);
            sql.AddField(NixFilesystemTbl.Options_LTH, Options);
            sql.Insert();
        }
    }

    /// <summary>A named value of the report, kept as text with its type.</summary>
    public class DbVarTbl : Table<DbVarTbl>
    {
        /// <summary>
        /// All four columns are text; Type_LTH holds the type as a string, not as an enum number.
        /// </summary>
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field Value_LTH = F<string>("Value_LTH");
        public static readonly Field Type_LTH = F<string>("Type_LTH");
        public static readonly Field Source_LTH = F<string>("Source_LTH");
    }
}
