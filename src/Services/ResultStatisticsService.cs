using System.Data;

namespace TordeRa.Services;

public static class ResultStatisticsService
{
    /// <summary>
    /// One row per column of the result: how many values and nulls, distinct values, and the
    /// smallest and largest value. Numbers are compared as numbers and get a sum and an average;
    /// dates compare as dates and any other value as text.
    /// </summary>
    public static DataTable Build(DataTable source)
    {
        var result = new DataTable("Statistics");
        result.Columns.Add("Column"); result.Columns.Add("Type"); result.Columns.Add("Values", typeof(int)); result.Columns.Add("Nulls", typeof(int));
        result.Columns.Add("Distinct", typeof(int)); result.Columns.Add("Min"); result.Columns.Add("Max"); result.Columns.Add("Sum", typeof(double)); result.Columns.Add("Average", typeof(double));
        foreach (DataColumn col in source.Columns)
        {
            var values = source.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => r[col]).Where(v => v != DBNull.Value && v != null).ToList();
            var nulls = source.Rows.Cast<DataRow>().Count(r => r.RowState != DataRowState.Deleted) - values.Count;
            var distinct = values.Select(v => Convert.ToString(v)).Distinct().Count();
            var numeric = Type.GetTypeCode(col.DataType) is >= TypeCode.SByte and <= TypeCode.Decimal;
            var row = result.Rows.Add(col.ColumnName, col.DataType.Name, values.Count, nulls, distinct);
            if (values.Count == 0) continue;
            if (numeric)
            {
                var numbers = values.Select(v => Convert.ToDouble(v)).ToList();
                row["Min"] = numbers.Min(); row["Max"] = numbers.Max(); row["Sum"] = numbers.Sum(); row["Average"] = Math.Round(numbers.Average(), 4);
            }
            else if (col.DataType == typeof(DateTime)) { row["Min"] = values.Cast<DateTime>().Min().ToString("s"); row["Max"] = values.Cast<DateTime>().Max().ToString("s"); }
            else if (col.DataType != typeof(byte[]))
            {
                var texts = values.Select(v => Convert.ToString(v) ?? string.Empty).OrderBy(x => x, StringComparer.Ordinal).ToList();
                row["Min"] = texts[0]; row["Max"] = texts[texts.Count - 1];
            }
        }
        return result;
    }
}
