/*
 * Sample row type and matching headers for filling the data grid: ten rows with names test0 to
 * test9, sizes 0 to 9 and the current time, plus one header per property.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    public class TestRow
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public DateTime Created { get; set; }
        public TestRow()
        { }

        public TestRow(string name, int size, DateTime created)
        {
            Name = name;
            Size = size;
            Created = created;
        }

        public static List<TestRow> CreateRows()
        {
            var list = new List<TestRow>();
            for (int i = 0; i < 10; i++)
            {
                // DateTime.Now is read on each pass, so the Created values can differ slightly
                // between rows.
                list.Add(new TestRow("test" + i, i, DateTime.Now));
            }
            return list;
        }
        public static List<SdDataGridHeader> CreateTestHeaders()
        {
            // The headers are named after the three properties, so column generation, which
            // matches by property name, keeps all three columns. Only Name is given a second
            // argument.
            return new List<SdDataGridHeader> { new SdDataGridHeader("Name", "Name_LT"), new SdDataGridHeader("Size"), new SdDataGridHeader("Created") };
        }
    }
}
