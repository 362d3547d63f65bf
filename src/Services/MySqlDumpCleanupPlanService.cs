/*
 * Asks the retention service for dumps older than the day limit and wraps them in a plan with
 * their count and total bytes. It can also render that plan as text.
 */
namespace TordeRa.Services;
public sealed class MySqlDumpCleanupPlanService {
    public DumpCleanupPlan Build(string folder,int olderThanDays){var svc=new MySqlDumpRetentionService();var c=svc.FindOlderThan(folder,olderThanDays);return new DumpCleanupPlan(c.Count,svc.TotalBytes(c),c);}
    /// <summary>
    /// Right-aligns age to width 4 and bytes to width 12, with thousands separators.
    /// </summary>
    public string BuildText(DumpCleanupPlan plan)=>$"Candidates: {plan.Files}{Environment.NewLine}Recoverable bytes: {plan.Bytes:N0}{Environment.NewLine}"+string.Join(Environment.NewLine,plan.Candidates.Select(x=>$"{x.AgeDays,4} days | {x.Bytes,12:N0} | {x.File}"));
}
