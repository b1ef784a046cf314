/*
 * Reads physical and swap memory sizes in bytes from free -b into the shared _Memory object during
 * OnPreCollect, then fills its display strings. Run writes that object inside a transaction,
 * storing whatever OnPreCollect left in _Memory.
 */
using System;
using System.Text.RegularExpressions;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
    public class ScMemory : MultiThreadCollector
    {
        private readonly Diag.Os.Memory _Memory = new Diag.Os.Memory();
        
        public override void OnPreCollect()
        {
            var free = new NixExe("free", "-b");
            string[] lines = Diag.Os.Linux.NixCmd.StringsOut(free, StringSplitOptions.RemoveEmptyEntries);
            free.Write(Db);

            // Only the "Mem:" and "Swap:" lines are used; other lines are ignored. When free failed
            // there are no lines and every figure stays 0.
            foreach (var line in lines ?? new string[0])
            {
                if (line.StartsWith("Mem:")) SetMemory(line);
                else if (line.StartsWith("Swap:")) SetSwap(line);
            }

            UpdateStrs();
        }

        public override SdCmdTbl.Status Run()
        {
            SdConsole.WriteLine("Collecting information about installed/available Memory...");
            Sql.TransactionBegin(Db);
            _Memory.Write(Db, false);
            Sql.TransactionEnd(Db);

            return SdCmdTbl.Status.SUCCESS;
        }

        private void SetMemory(string str)
        {
            // Splitting on runs of non-digits leaves an empty first element from the label, so
            // parts[1] is the first number and parts[3] the third; e.g. "Mem: 8000 5000 2000"
            // gives total 8000, available 2000 and load (8000-2000)/8000*100 = 75.
            var parts = Regex.Split(str, @"\D+");
            if (parts.Length == 0) return;
            
            _Memory.TotalPhys = ulong.Parse(parts[1]);
            _Memory.AvailPhys = ulong.Parse(parts[3]);
            // Dividing as double keeps the fraction until the cast to uint truncates it to a whole
            // percentage.
            _Memory.MemoryLoad = (uint)(((double)_Memory.TotalPhys - _Memory.AvailPhys) / _Memory.TotalPhys * 100);
        }

        private void SetSwap(string str)
        {
            var parts = Regex.Split(str, @"\D+");
            if (parts.Length == 0) return;
            // The Swap line is read with the same column positions as the Mem line.
            _Memory.TotalPageFile = ulong.Parse(parts[1]);
            _Memory.AvailPageFile = ulong.Parse(parts[3]);
        }

        private void UpdateStrs()
        {
            _Memory.TotalPhysStr = SdConvert.FormatSize((long)_Memory.TotalPhys);
            _Memory.AvailPhysStr = SdConvert.FormatSize((long)_Memory.AvailPhys);
            // MemoryLoad is a percentage.
            _Memory.MemoryLoadStr = _Memory.MemoryLoad + " %";

            _Memory.TotalPageFileStr = SdConvert.FormatSize((long)_Memory.TotalPageFile);
            _Memory.AvailPageFileStr = SdConvert.FormatSize((long)_Memory.AvailPageFile);
        }
    }
}
