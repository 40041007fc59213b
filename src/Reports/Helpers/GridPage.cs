using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Reports.Helpers
{
    /// <summary>
    /// One page of a data grid: RowsPerPage rows of its data source, the page number read from the query string.
    /// Views/Shared/_GridPager.cshtml reloads the grid in Target from Url with another page.
    /// </summary>
    public class GridPage
    {
        public GridPage(DataTable table, int rowsPerPage, string page, string url, string target)
        {
            var size = Math.Max(rowsPerPage, 1);
            int.TryParse(page, out var number);
            Count = Math.Max((table.Rows.Count + size - 1) / size, 1);
            Number = Math.Min(Math.Max(number, 1), Count);
            Rows = table.Rows.Cast<DataRow>().Skip((Number - 1) * size).Take(size);
            Url = url;
            Target = target;
        }

        public int Number { get; }
        public int Count { get; }
        public IEnumerable<DataRow> Rows { get; }
        public string Url { get; }
        public string Target { get; }

        public string Address(int number) => Url + (Url.Contains("?") ? "&" : "?") + "page=" + number;
    }
}
