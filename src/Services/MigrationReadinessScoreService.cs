/*
 * Scores migration readiness starting from 100, subtracting a fixed penalty and adding a warning
 * for each missing safeguard, then grading the clamped score.
 */
using TordeRa.Models;
namespace TordeRa.Services;
public sealed class MigrationReadinessScoreService
{
    public MigrationReadinessScore Calculate(DatabaseConnectionInfo source,DatabaseConnectionInfo target,int selectedTables,bool hasBackup,bool preflightOk,bool rowVerificationEnabled,bool checksumEnabled)
    {
        int score=100; var warnings=new List<string>();
        // Zero and negative counts both count as no tables.
        if(selectedTables<=0){score-=40;warnings.Add("No tables selected.");}
        if(!hasBackup){score-=20;warnings.Add("Target backup/snapshot not confirmed.");}
        if(!preflightOk){score-=20;warnings.Add("Preflight has not been confirmed as clean.");}
        if(!rowVerificationEnabled){score-=10;warnings.Add("Row-count verification is disabled.");}
        if(!checksumEnabled){score-=10;warnings.Add("Sample checksum verification is disabled.");}
        // A same-kind pair only adds a warning and costs no points.
        if(source.Kind==target.Kind)warnings.Add("Source and target use the same provider kind; verify that this is intentional.");
        score=Math.Clamp(score,0,100);
        // For example, no backup and no checksum gives 100-20-10=70, which is grade C.
        string grade=score>=90?"A":score>=75?"B":score>=60?"C":score>=40?"D":"F";
        return new(score,grade,warnings);
    }
}
