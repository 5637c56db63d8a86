/*
 * Drives the static Datafiller through its usual sequence: load a template with InitByString or
 * InitByFile, optionally set braces, run a Parse, ParseDataTable or BarChartDataTable call, then
 * read Content. Content and the brace pair are shared static state that each test resets by
 * reinitialising, which is why the assembly attribute turns off parallel test runs. WriteFile
 * supplies on-disk templates and footers, and ItemTable builds the table most table tests feed in.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CalraVia.Foundation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalraVia.Foundation.Tests
{
    public class DatafillerTests
    {
        /// <summary>
        /// Fields fill markers under the given prefix; the test expects Note, left null, and Title,
        /// a property, to keep their markers.
        /// </summary>
        public class Order
        {
            public int Id = 7;
            public string Name = "Tea";
            public DateTime Date = new DateTime(2026, 3, 4);
            public string Note;
            public string Title { get { return "property"; } }
        }

        /// <summary>
        /// Opening tag the expected output puts on every data and page-label row, shared by the
        /// table assertions.
        /// </summary>
        private const string Row = "<tr height='20' width=100% bgColor='#ffffff'>";

        // "合计" and "模板" as GB2312 bytes, written without the library's encoding registration.
        private static readonly byte[] Total = { 0xBA, 0xCF, 0xBC, 0xC6 };
        private static readonly byte[] Template = { 0xC4, 0xA3, 0xB0, 0xE5 };

        /// <summary>
        /// Path.GetTempFileName creates the file, and callers delete it once the template or footer
        /// has been read.
        /// </summary>
        private static string WriteFile(byte[] bytes)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllBytes(fileName, bytes);
            return fileName;
        }

        // Kind (hidden), Group (string, merged), Item (string), Qty (int).
        private static DataTable ItemTable(params object[] rows)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Kind", typeof(int)).ExtendedProperties["Visible"] = false;
            table.Columns.Add("Group", typeof(string)).ExtendedProperties["MergeCell"] = true;
            table.Columns.Add("Item", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            // Rows come as flat triples of Group, Item and Qty with Kind always 0, so three values
            // give one row and no values an empty table; a count not divisible by three throws
            // IndexOutOfRangeException.
            for (int i = 0; i < rows.Length; i += 3)
                table.Rows.Add(0, rows[i], rows[i + 1], rows[i + 2]);
            return table;
        }

        [Fact]
        public void Parse_FillsBuiltInMarkers()
        {
            Datafiller.InitByString("<%Company%>|<%CurrentDate%>|<%Now%>|<%CurrentTime%>");
            Datafiller.Parse();

            string[] parts = Datafiller.Content.Split('|');
            Assert.Equal("示例信息技术有限公司", parts[0]);
            Assert.Equal(DateTime.Now.ToShortDateString(), parts[1]);
            Assert.DoesNotContain("<%", Datafiller.Content);
        }

        [Fact]
        public void InitByFile_ReadsGb2312_AndMissingFileGivesEmptyTemplate()
        {
            string fileName = WriteFile(Template.Concat(Encoding.ASCII.GetBytes("<%Company%>")).ToArray());
            Datafiller.InitByFile(fileName);
            File.Delete(fileName);
            Assert.Equal("模板<%Company%>", Datafiller.Content);

            // The file is already deleted, so this call and the empty path both leave an empty
            // template.
            Datafiller.InitByFile(fileName);
            Assert.Equal("", Datafiller.Content);
            Datafiller.InitByFile("");
            Assert.Equal("", Datafiller.Content);
        }

        [Fact]
        public void Braces_AreSetByCallers_AndResetByInit()
        {
            Datafiller.InitByString("[Company] <%Company%>");
            Datafiller.SetBrace("[", "]");
            Datafiller.Parse();
            // Only the current brace pair is matched, so the marker in default braces is left
            // alone.
            Assert.Equal("示例信息技术有限公司 <%Company%>", Datafiller.Content);

            // Reinitialising, even with a null path, restores the default braces that SetBrace
            // changed.
            Datafiller.InitByFile(null);
            Assert.Equal("<%", Datafiller.LeftBrace);
            Assert.Equal("%>", Datafiller.RightBrace);

            Datafiller.InitByString("{{o.Id}} <%o.Id%>");
            Datafiller.Parse("{{", "}}", "o", new Order());
            Assert.Equal("7 <%o.Id%>", Datafiller.Content);
            // Braces given to Parse stay in force after the call.
            Assert.Equal("{{", Datafiller.LeftBrace);
            Assert.Equal("}}", Datafiller.RightBrace);
        }

        [Fact]
        public void Parse_AssignmentAndList_ReplaceRawKeys_UnlessKeyOrValueEmpty()
        {
            Datafiller.InitByString("$a$ $b$");
            Datafiller.Parse(new DataAssignment("$a$", "1"));
            // An empty value, a null key and an empty key are all ignored, so $b$ survives; keys
            // are matched verbatim, without braces.
            Datafiller.Parse(new DataAssignment("$b$", ""));
            Datafiller.Parse(new DataAssignment(null, "2"));
            Datafiller.Parse(new DataAssignment("", "3"));
            Assert.Equal("1 $b$", Datafiller.Content);

            DataAssignmentList list = new DataAssignmentList();
            list.Add(new DataAssignment("$a$", "1"));
            list.Add(new DataAssignment("$b$", "2"));
            Datafiller.InitByString("$a$ $b$ $a$");
            // Every occurrence of each key is replaced, giving 1 2 1.
            Datafiller.Parse(list);
            Assert.Equal("1 2 1", Datafiller.Content);
        }

        [Fact]
        public void Parse_Object_FillsFieldsAndBuiltIns_AndLeavesNullAndPropertyMarkers()
        {
            Datafiller.InitByString("<%o.Id%> <%o.Name%> <%o.Date%> <%o.Note%> <%o.Title%> <%Company%>");
            Datafiller.Parse("o", new Order());
            // DateTime fields are written with ToLongDateString, and built-in markers are filled
            // in the same call.
            Assert.Equal("7 Tea " + new DateTime(2026, 3, 4).ToLongDateString() + " <%o.Note%> <%o.Title%> 示例信息技术有限公司",
                Datafiller.Content);

            Datafiller.InitByString("<%Name%> <%o.Name%>");
            // A null prefix makes markers plain field names, so only the bare Name marker is
            // filled.
            Datafiller.Parse(null, new Order());
            Assert.Equal("Tea <%o.Name%>", Datafiller.Content);
        }

        [Fact]
        public void ParseDataTable_WritesClosedTable_WithMergedAndHiddenColumnsAndEncodedCells()
        {
            Datafiller.InitByString("<p>A</p><%T%><p>B</p>");
            // Triples x/bold tag/1, x/c/2, y/d/3: the first x row gets rowspan 2, the second omits
            // its Group cell, y gets rowspan 1, the tag text is HTML-encoded, and the hidden Kind
            // column has no header or cell.
            Datafiller.ParseDataTable(true, "T", ItemTable("x", "<b>", 1, "x", "c", 2, "y", "d", 3));

            string content = Datafiller.Content;
            Assert.StartsWith("<p>A</p><table name='dataTable'", content);
            Assert.Contains("<tr height='25' width=100% bgColor='#ffffff'><td height='30'><strong>Group</strong></td>"
                + "<td height='30'><strong>Item</strong></td><td height='30'><strong>Qty</strong></td></tr>", content);
            Assert.Contains(Row + "<td height='20' align='left' rowspan='2'>x</td><td height='20' align='left' >&lt;b&gt;</td>", content);
            Assert.Contains(Row + "<td height='20' align='left' >c</td><td height='20' align=left>2</td></tr>", content);
            Assert.Contains(Row + "<td height='20' align='left' rowspan='1'>y</td>", content);
            // With the closing form the table ends in a closing Table tag, and the template text
            // after the marker follows it.
            Assert.EndsWith("</tr>\r\n</Table>\r\n<p>B</p>", content);
        }

        [Fact]
        public void ParseDataTable_WithFooter_AddsFooterFileAfterTable()
        {
            string footer = WriteFile(Total);
            Datafiller.InitByString("<%T%><p>B</p>");
            Datafiller.ParseDataTable(true, "T", ItemTable("x", "c", 1), footer);
            File.Delete(footer);

            Assert.Contains(Row + "<td height='20' align='left' rowspan='1'>x</td>", Datafiller.Content);
            // Footer file text is inserted straight after the closing Table tag and before the
            // rest of the template.
            Assert.EndsWith("</tr>\r\n</Table>\r\n合计<p>B</p>", Datafiller.Content);
        }

        [Fact]
        public void ParseDataTable_Paged_WritesOneDivPerPage_WithBlankCellForContinuedRun()
        {
            Datafiller.InitByString("<h1>H</h1><%T%>");
            // Three rows at two per page give two div blocks, each repeating the text before the
            // marker, the second starting with a page break; rowspan 3 counts the whole x run,
            // which continues on page two as an empty cell.
            Datafiller.ParseDataTable(false, "T", ItemTable("x", "a", 1, "x", "b", 2, "x", "c", 3), 2);

            Assert.Equal("<div>\r\n<h1>H</h1>"
                + Row + "<td height='20' align='left' rowspan='3'>x</td><td height='20' align='left' >a</td><td height='20' align=middle>1</td></tr>\r\n"
                + Row + "<td height='20' align='left' >b</td><td height='20' align=middle>2</td></tr>\r\n"
                + Row + "<td align=right colspan='4'>第1/2页</td></tr>\r\n</div>\r\n"
                + "<div style='page-break-before: always'>\r\n<h1>H</h1>"
                + Row + "<td height='20' align='left'></td><td height='20' align='left' >c</td><td height='20' align=middle>3</td></tr>\r\n"
                + Row + "<td align=right colspan='4'>第2/2页</td></tr>\r\n</div>\r\n",
                Datafiller.Content);

            Datafiller.InitByString("<%T%>");
            // An empty table leaves the marker in place rather than writing pages.
            Datafiller.ParseDataTable(false, "T", ItemTable(), 2);
            Assert.Equal("<%T%>", Datafiller.Content);
        }

        [Fact]
        public void ParseDataTable_PagedWithFooter_ClosesEachPage_AndAddsFooterToLastPageOnly()
        {
            string footer = WriteFile(Total);
            Datafiller.InitByString("<%T%>");
            // Rows x/a, y/b, y/c at two per page: page two opens with an empty cell for the
            // continued y run.
            Datafiller.ParseDataTable(true, "T", ItemTable("x", "a", 1, "y", "b", 2, "y", "c", 3), 2, footer);
            File.Delete(footer);

            string content = Datafiller.Content;
            Assert.Equal(2, content.Split("<table name='dataTable'").Length - 1);
            Assert.Contains("第1/2页</td></tr>\r\n</Table>\r\n</div>\r\n<div style='page-break-before: always'>\r\n<table", content);
            Assert.Contains(Row + "<td height='20' align='left'></td><td height='20' align='left' >c</td><td height='20' align=right>3</td>", content);
            Assert.EndsWith("第2/2页</td></tr>\r\n</Table>\r\n合计</div>\r\n", content);
            // Two parts means the footer appears once, at the end of the last page.
            Assert.Equal(2, content.Split("合计").Length);
        }

        [Fact]
        public void BarChartDataTable_SplitHeaderFollowedByPlainColumn_WritesGroupedHeaderAndRowKinds()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Kind", typeof(int)).ExtendedProperties["Visible"] = false;
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Sales-Q1", typeof(int)).ExtendedProperties["ColSplit"] = "-";
            table.Columns.Add("Sales-Q2", typeof(int)).ExtendedProperties["ColSplit"] = "-";
            table.Columns.Add("Total", typeof(int));
            // Columns sharing a ColSplit separator are expected under one group header with
            // colspan and a second header row of suffixes, while other columns take HeadRowSpan as
            // rowspan; DataRowHeight sets the data row height.
            table.ExtendedProperties["HeadRowSpan"] = 2;
            table.ExtendedProperties["DataRowHeight"] = 18;
            table.Rows.Add(0, "North", 1, 2, 3);
            table.Rows.Add(1, null, 0, 0, 0);
            // Kind drives each row's form in the expected output: 0 is a normal data row, 1 a
            // five-pixel black separator, and 2 a row without its Name cell.
            table.Rows.Add(2, "Sum", 1, 2, 3);
            string footer = WriteFile(Total);
            Datafiller.InitByString("<%T%>");
            // Nothing follows the marker, so the output ends with the footer.
            Datafiller.BarChartDataTable(true, "T", table, footer);
            File.Delete(footer);

            Assert.EndsWith("<tr height='25' width=100% bgColor='#ffffff'><td height='25' rowspan='2'><strong>Name</strong></td>"
                + "<td align='center' height='25'colspan=2 width='40%'><strong>Sales</strong></td>"
                + "<td height='25' rowspan='2'><strong>Total</strong></td></tr>\r\n"
                + "<tr height='25' width=100% bgColor='#ffffff'><td align='center' height='25' width='20%'><strong>Q1</strong></td>"
                + "<td align='center' height='25' width='20%'><strong>Q2</strong></td></tr>\r\n"
                + "<tr height='18' width=100% bgColor='#ffffff'><td height='18' align='left' rowspan='1'>North</td>"
                + "<td height='18' align='middle'>1</td><td height='18' align='middle'>2</td><td height='18' align='middle'>3</td></tr>\r\n"
                + "<tr height='5' width=100% bgColor='#ffffff'><td height='5' bgColor='#000000'></td>"
                + "<td height='5' bgColor='#000000'></td><td height='5' bgColor='#000000'></td></tr>\r\n"
                + "<tr height='18' width=100% bgColor='#ffffff'><td height='18' align='middle'>1</td>"
                + "<td height='18' align='middle'>2</td><td height='18' align='middle'>3</td></tr>\r\n"
                + "</Table>\r\n合计", Datafiller.Content);
        }

        [Fact]
        public void DataTableCalls_LeaveContentWithoutTheirMarker()
        {
            Datafiller.InitByString("<%Other%>");
            Datafiller.ParseDataTable(true, "T", ItemTable("x", "a", 1));
            Datafiller.ParseDataTable(true, "T", ItemTable("x", "a", 1), 1);
            // The template has no T marker, so none of the three table calls changes it.
            Datafiller.BarChartDataTable(true, "T", ItemTable("x", "a", 1), null);
            Assert.Equal("<%Other%>", Datafiller.Content);
        }
    }
}
