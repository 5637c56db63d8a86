/*
 * Loads the template file named by the first argument, fills markers from an Invoice's fields
 * under the prefix Invoice and a two-row table at the Lines marker, then prints the result.
 * InitByFile must run first because the parses edit its loaded content.
 */
using System;
using System.Data;
using CalraVia.Foundation;

namespace CalraVia.Foundation.Example
{
    public class Invoice
    {
        public string Customer = "Lin Wei";
        public DateTime Date = DateTime.Today;
    }

    public class Program
    {
        // Fills the template file named on the command line and writes it to standard output.
        public static void Main(string[] args)
        {
            Datafiller.InitByFile(args[0]);

            DataTable lines = new DataTable();
            lines.Columns.Add("Item", typeof(string));
            lines.Columns.Add("Qty", typeof(int));
            lines.Rows.Add("Paper", 2);
            lines.Rows.Add("Ink", 1);

            Datafiller.Parse("Invoice", new Invoice());
            Datafiller.ParseDataTable(true, "Lines", lines);

            Console.WriteLine(Datafiller.Content);
        }
    }
}
