/*
 * Declares the EventLogTbl columns that hold collected event records, and writes the records of
 * one log in the classic binary .evt layout. Write queries the named log's rows in record-number
 * order and reserves room for the file header. It emits each record through WriteRecord, appends
 * the end-of-file record, then seeks back to fill in the header with offsets and record numbers it
 * only knows at the end. The writer shares the caller's stream and puts its position back at the
 * end after each Write.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Tables
{
    /// <summary>One record of a Windows event log (LogName_LTH: Application, System, ...).</summary>
    public class EventLogTbl : Table<EventLogTbl>
    {
        /// <summary>
        /// Write selects a log's rows by equality on this name.
        /// </summary>
        public static readonly Field LogName_LTH = F<string>("LogName_LTH");
        /// <summary>
        /// Both the ordering key in Write and the number each record carries in the file, where it
        /// is cast to uint.
        /// </summary>
        public static readonly Field RecordNumber_LTH = F<long>("RecordNumber_LTH");
        /// <summary>
        /// Both times become seconds since 1970 in the file; a time at or before 1970 becomes 0.
        /// </summary>
        public static readonly Field TimeGenerated_LTH = F<DateTime>("TimeGenerated_LTH");
        public static readonly Field TimeWritten_LTH = F<DateTime>("TimeWritten_LTH");
        public static readonly Field EventId_LTH = F<long>("EventId_LTH");
        /// <summary>1 error, 2 warning, 4 information, 8 audit success, 16 audit failure.</summary>
        public static readonly Field EventType_LTH = F<int>("EventType_LTH");
        public static readonly Field Category_LTH = F<int>("Category_LTH");
        public static readonly Field Source_LTH = F<string>("Source_LTH");
        public static readonly Field ComputerName_LTH = F<string>("ComputerName_LTH");
        /// <summary>The record's insertion strings, one a line.</summary>
        public static readonly Field Strings_LTH = F<string>("Strings_LTH");
        /// <summary>
        /// Raw bytes copied after the strings; a null cell becomes no data.
        /// </summary>
        public static readonly Field Data_LTH = F<byte[]>("Data_LTH");
    }
}

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Writes one event log of the report as a legacy .evt file: the ELF_LOGFILE_HEADER, an
    /// EVENTLOGRECORD for each EventLogTbl row of the log (by record number), and the
    /// ELF_EOF_RECORD. The stream must be seekable; the header is written last.
    /// </summary>
    public class EventLogFileWriter : IDisposable
    {
        /// <summary>
        /// HeaderSize is the 48 bytes of the twelve header words, and EofSize the 40 bytes of the
        /// ten end-of-file words. Signature goes into the header and into every record.
        /// </summary>
        private const int HeaderSize = 0x30, EofSize = 0x28, Signature = 0x654c664c;
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly BinaryWriter _Writer;

        public EventLogFileWriter(Stream stream)
        {
            // leaveOpen is true, so Dispose flushes and releases the writer but leaves the
            // caller's stream open.
            _Writer = new BinaryWriter(stream, Encoding.Unicode, true);
        }

        public void Write(Db db, string logName)
        {
            var sql = new Sql<EventLogTbl>(db);
            // The field order here fixes the row indexes WriteRecord reads: 0 for the record
            // number through 9 for the data.
            sql.AddFields(EventLogTbl.RecordNumber_LTH, EventLogTbl.TimeGenerated_LTH, EventLogTbl.TimeWritten_LTH, EventLogTbl.EventId_LTH,
                EventLogTbl.EventType_LTH, EventLogTbl.Category_LTH, EventLogTbl.Source_LTH, EventLogTbl.ComputerName_LTH,
                EventLogTbl.Strings_LTH, EventLogTbl.Data_LTH);
            sql.Where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Equals, logName);
            sql.AddOrderBy(EventLogTbl.RecordNumber_LTH, SqlInst.OrderBy.Ascending);
            // Offsets in the header and EOF record are measured from the stream position at entry,
            // not from the stream's start.
            long start = _Writer.BaseStream.Position;
            _Writer.Write(new byte[HeaderSize]);
            // With no rows, oldest stays 0 and is set to 1 below, and next stays 1. An empty log
            // is then the 48-byte header followed by the EOF record at offset 48, 88 bytes in all.
            uint oldest = 0, next = 1;
            foreach (DataRow row in sql.ExecuteRows().Rows)
            {
                uint number = (uint)SdConvert.ChangeType<long>(row[0]);
                // The first row has the lowest number under the ascending order, so it sets
                // oldest; next ends one past the last number. For example, records 5 to 9 give
                // oldest 5 and next 10.
                if (oldest == 0) oldest = number;
                next = number + 1;
                WriteRecord(row, number);
            }
            if (oldest == 0) oldest = 1;
            uint eof = (uint)(_Writer.BaseStream.Position - start);
            // EOF record: its size, four fixed marker words, begin offset, end offset (eof), next
            // record number, oldest number, and its size again.
            foreach (uint value in new uint[] { EofSize, 0x11111111, 0x22222222, 0x33333333, 0x44444444, HeaderSize, eof, next, oldest, EofSize })
                _Writer.Write(value);
            uint size = (uint)(_Writer.BaseStream.Position - start);
            _Writer.Seek((int)start, SeekOrigin.Begin);
            // Header: size, signature, version 1.1, start offset, end offset, next and oldest
            // record numbers, the whole size, two zero words, and the size again to close it.
            foreach (uint value in new uint[] { HeaderSize, Signature, 1, 1, HeaderSize, eof, next, oldest, size, 0, 0, HeaderSize })
                _Writer.Write(value);
            // Returns to the end so anything written next follows the EOF record and does not
            // overwrite the header.
            _Writer.Seek(0, SeekOrigin.End);
        }

        private void WriteRecord(DataRow row, uint number)
        {
            // Lines are split on newline, empty lines are dropped and a trailing carriage return
            // is cut, so "a\r\n\r\nb" gives two strings.
            string[] strings = (row[8] as string ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            byte[] data = row[9] as byte[] ?? new byte[0];
            // Source and computer name, each NUL-terminated, in UTF-16.
            byte[] names = Encoding.Unicode.GetBytes((row[6] as string ?? string.Empty) + "\0" + (row[7] as string ?? string.Empty) + "\0");
            // 56 is the fixed part written below: six uints, four ushorts, then six more uints.
            // Strings start after the names, rounded up to 4 bytes; the SID has length 0 and is
            // given that same offset.
            int sidOffset = Align(56 + names.Length);
            byte[] text = Encoding.Unicode.GetBytes(string.Concat(Array.ConvertAll(strings, s => s.TrimEnd('\r') + "\0")));
            int dataOffset = sidOffset + text.Length;
            // Example: names "App" and "PC" take 14 bytes, so 56+14=70 rounds to 72; strings
            // "a","b" add 8, giving 80. Five data bytes make 85, which rounds to 88, plus the
            // 4-byte trailing length gives 92.
            int length = Align(dataOffset + data.Length) + 4;
            foreach (uint value in new uint[] { (uint)length, Signature, number, Seconds(row[1]), Seconds(row[2]), (uint)SdConvert.ChangeType<long>(row[3]) })
                _Writer.Write(value);
            _Writer.Write((ushort)SdConvert.ChangeType<int>(row[4]));
            _Writer.Write((ushort)strings.Length);
            _Writer.Write((ushort)SdConvert.ChangeType<int>(row[5]));
            _Writer.Write((ushort)0);
            foreach (uint value in new uint[] { 0, (uint)sidOffset, 0, (uint)sidOffset, (uint)data.Length, (uint)dataOffset })
                _Writer.Write(value);
            _Writer.Write(names);
            // Zero padding from the end of the names up to the 4-byte-aligned string offset (2
            // bytes in the example).
            _Writer.Write(new byte[sidOffset - 56 - names.Length]);
            _Writer.Write(text);
            _Writer.Write(data);
            // Zero padding after the data up to the aligned end (3 bytes in the example), so the
            // next record starts on a 4-byte boundary.
            _Writer.Write(new byte[length - 4 - dataOffset - data.Length]);
            // The length is repeated at the record's end as well as its start.
            _Writer.Write((uint)length);
        }

        private static int Align(int offset)
        {
            // Rounds up to a multiple of 4: 70 gives 72, and 72 stays 72.
            return (offset + 3) & ~3;
        }

        /// <summary>Seconds since 1970-01-01 UTC; a stored time without a zone is taken as UTC.</summary>
        private static uint Seconds(object value)
        {
            DateTime time = SdConvert.ChangeType(value, Epoch);
            if (time.Kind == DateTimeKind.Local) time = time.ToUniversalTime();
            // The cast drops fractions: 1.9 seconds after 1970 gives 1.
            return time <= Epoch ? 0 : (uint)(time - Epoch).TotalSeconds;
        }

        public void Dispose()
        {
            _Writer.Flush();
            _Writer.Dispose();
        }
    }
}
