/*
 * Builds a table with the template's schema and fills it with count synthetic rows, choosing each
 * column's value from its underlying type. Values come from the row index, today's date or a
 * shared random generator. Auto-increment columns are left for the table to fill.
 */
using System.Data;

namespace TordeRa.Services;

public static class DataGeneratorService
{
    public static DataTable Generate(DataTable template, int count)
    {
        // Clone copies the columns and constraints but not the rows, so the template itself is
        // left unchanged.
        var table = template.Clone();
        var rng = new Random();
        // The index starts at 1, so the first row gets 1; a count of zero or less gives an empty
        // table.
        for (var i = 1; i <= count; i++)
        {
            var row = table.NewRow();
            foreach (DataColumn col in table.Columns)
            {
                // Skipped so the column's own seed and step supply the value.
                if (col.AutoIncrement) continue;
                var t = Nullable.GetUnderlyingType(col.DataType) ?? col.DataType;
                // Integer columns get the row number. For example, row 3 gives 3 and string values
                // like "Sample_Name_3", cut from the front to the column's MaxLength so the row
                // number stays; dates go back one day per row from today.
                object? value = t == typeof(string) ? Fit($"Sample_{col.ColumnName}_{i}", col.MaxLength) :
                    t == typeof(int) ? i :
                    t == typeof(long) ? (long)i :
                    t == typeof(short) ? (short)Math.Min(i, short.MaxValue) :
                    t == typeof(decimal) ? (decimal)(rng.NextDouble() * 1000) :
                    t == typeof(double) ? rng.NextDouble() * 1000 :
                    t == typeof(float) ? (float)(rng.NextDouble() * 1000) :
                    t == typeof(bool) ? i % 2 == 0 :
                    t == typeof(DateTime) ? DateTime.Today.AddDays(-i) :
                    t == typeof(Guid) ? Guid.NewGuid() :
                    t == typeof(byte[]) ? new byte[] { (byte)(i % 255) } :
                    t == typeof(byte) ? (byte)(i % 255) :
                    t == typeof(uint) ? (uint)i :
                    t == typeof(ulong) ? (ulong)i :
                    t == typeof(ushort) ? (ushort)Math.Min(i, ushort.MaxValue) :
                    t.IsEnum ? Enum.GetValues(t).GetValue(0) ?? DBNull.Value :
                    col.AllowDBNull ? DBNull.Value : Activator.CreateInstance(t) ?? DBNull.Value;
                // When the chosen value is DBNull nothing is assigned, and the new row keeps
                // whatever default the column gives it.
                if (value != DBNull.Value) row[col] = value;
            }
            table.Rows.Add(row);
        }
        return table;
    }

    /// <summary>
    /// Keeps the tail of a too-long string so the row number survives, e.g. "Sample_Code_12" with
    /// MaxLength 5 becomes "de_12"; a MaxLength of -1 (no limit) or 0 leaves the string whole.
    /// </summary>
    private static string Fit(string value, int maxLength) => maxLength > 0 && value.Length > maxLength ? value.Substring(value.Length - maxLength) : value;
}
