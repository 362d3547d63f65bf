/*
 * Exports the connected database to a ZIP at a path the user picks, passing the data checkbox and
 * rows-per-table limit to DatabasePackageExportService.ExportAsync. The cancellation source exists
 * only while an export runs: Cancel triggers it, and the finally block re-enables Export, disposes
 * the source and clears it. Progress is reported through a Progress created on the UI thread, so
 * its handler can update the bar and label directly.
 */
using TordeRa.Models;
using TordeRa.Services;

namespace TordeRa.Forms;

public partial class DatabasePackageExportForm:Form
{
    private readonly Core.IDatabaseProvider p;

    private readonly DatabaseConnectionInfo c;

    private System.Threading.CancellationTokenSource? cts;
    public DatabasePackageExportForm(Core.IDatabaseProvider p, DatabaseConnectionInfo c){this.p=p;this.c=c;InitializeComponent();}

    private async void btnExport_Click(object s,EventArgs e)
    {
        using var dlg=new SaveFileDialog{Filter="Database package (*.zip)|*.zip",FileName=$"{c.Name}_package_{DateTime.Now:yyyyMMdd_HHmm}.zip"};
        if(dlg.ShowDialog(this)!=DialogResult.OK)return;
        try
        {
            Toggle(false);cts=new();
            // Maximum is kept at 1 or more and Value is capped at it, so a Total of 0 or a Done of
            // 7 against a Total of 5 shows a full bar.
            var prog=new Progress<PackageExportProgress>(x=>{bar.Maximum=Math.Max(1,x.Total);bar.Value=Math.Min(x.Done,bar.Maximum);lbl.Text=$"{x.Done}/{x.Total}: {x.ObjectName}";});
            await DatabasePackageExportService.ExportAsync(p,c,dlg.FileName,chkData.Checked,(int)numRows.Value,prog,cts.Token);
            lbl.Text="Package created: "+dlg.FileName;
            MessageBox.Show(this,"Package export completed.","Export",MessageBoxButtons.OK,MessageBoxIcon.Information);
        }
        catch(OperationCanceledException){lbl.Text="Canceled";}
        catch(Exception ex){MessageBox.Show(this,ex.Message,"Package Export");}
        finally{Toggle(true);cts?.Dispose();cts=null;}
    }

    private void btnCancel_Click(object s,EventArgs e)=>cts?.Cancel();
    private void Toggle(bool enabled){btnExport.Enabled=enabled;btnCancel.Enabled=!enabled;}
}
