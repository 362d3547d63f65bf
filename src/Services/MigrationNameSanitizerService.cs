/*
 * Rewrites a name into a bounded identifier and reports whether anything changed.
 */
using System.Text; using System.Globalization;
namespace TordeRa.Services;
/// <summary>
/// Example: "3 tables" becomes "3_tables", then "_3_tables"; an all-symbol name becomes "object";
/// results are cut to 64 characters.
/// </summary>
public sealed class MigrationNameSanitizerService{public NameSanitization SanitizeForMySql(string name){var sb=new StringBuilder();foreach(var c in name.Normalize(NormalizationForm.FormKC)) sb.Append(char.IsLetterOrDigit(c)||c=='_'?c:'_'); var v=sb.ToString().Trim('_'); if(string.IsNullOrWhiteSpace(v))v="object"; if(char.IsDigit(v[0]))v="_"+v; if(v.Length>64)v=v[..64]; return new(name,v,!string.Equals(name,v,StringComparison.Ordinal));}}
