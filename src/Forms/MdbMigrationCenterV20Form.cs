/*
 * A Windows Forms window for working on MDB/ACCDB files. It builds and runs schema and data-change
 * plans, runs sync and delete previews between a source and a target connection, and stores
 * migration profiles. It also verifies and restores BLOB manifests and exports portable bundles.
 * Each handler reads its inputs from the controls, passes them to a service inside Busy, and shows
 * the result in txtOutput. The plan builders store their steps in _lastPlan, which only the
 * execute button runs, and changing the Access selection empties it. Busy holds the single
 * CancellationTokenSource, so only one operation runs at a time and Cancel stops it.
 */
using TordeRa.Core; using TordeRa.Models; using TordeRa.Services;
namespace TordeRa.Forms; public partial class MdbMigrationCenterV20Form:Form{private readonly DatabaseProviderFactory _factory;private readonly List<DatabaseConnectionInfo> _connections;private readonly MdbMigrationProfileV20Service _profiles=new();private CancellationTokenSource? _cts;private List<MdbV20SchemaStep> _lastPlan=[];public MdbMigrationCenterV20Form(DatabaseProviderFactory f,IEnumerable<DatabaseConnectionInfo> c){_factory=f;_connections=c.ToList();InitializeComponent();Bind();}
/// <summary>
/// The source and target boxes each get their own copy of the list, so their selections move
/// independently. The target starts on the second connection when there are at least two, so it
/// differs from the source by default. Tables() returns the checked names, while Table() takes the
/// highlighted item, then the first checked one, and throws if there is neither.
/// </summary>
void Bind(){cboAccess.DataSource=_connections.Where(x=>x.Kind==DatabaseKind.Access).ToList();cboSource.DataSource=_connections.ToList();cboTarget.DataSource=_connections.ToList();if(cboTarget.Items.Count>1)cboTarget.SelectedIndex=1;ReloadProfiles();cboAccess.SelectedIndexChanged+=(_,_)=>_lastPlan=[];} DatabaseConnectionInfo Access()=>cboAccess.SelectedItem as DatabaseConnectionInfo ?? throw new InvalidOperationException("Open/select an MDB/ACCDB connection first."); IReadOnlyList<string> Tables()=>lstTables.CheckedItems.Cast<object>().Select(x=>x.ToString()!).ToList(); string Table(){ return lstTables.SelectedItem?.ToString() ?? Tables().FirstOrDefault() ?? throw new InvalidOperationException("Select a table.");}
/// <summary>
/// Only objects whose Type contains "table", ignoring case, are listed, sorted by name and all
/// checked. The list is cleared only after the fetch succeeds, so a failed load keeps the previous
/// tables. This runs outside Busy, so it cannot be cancelled and is not blocked by a running
/// operation.
/// </summary>
async Task LoadTables(){if(cboSource.SelectedItem is not DatabaseConnectionInfo c)return;IReadOnlyList<DatabaseObjectInfo> objs;try{objs=await _factory.Get(c.Kind).GetObjectsAsync(c);}catch(Exception ex){MessageBox.Show(this,ex.Message,"MDB Migration Center v2.0");txtOutput.AppendText(Environment.NewLine+"ERROR: "+ex);return;}lstTables.Items.Clear();foreach(var t in objs.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).OrderBy(x=>x))lstTables.Items.Add(t,true);} async void cboSource_SelectedIndexChanged(object?s,EventArgs e)=>await LoadTables(); async void btnReload_Click(object?s,EventArgs e)=>await LoadTables();
/// <summary>
/// The add-column plan covers every checked table. Building a plan only stores it in _lastPlan and
/// shows its script; nothing is changed until the execute button is used.
/// </summary>
async void btnAddColumnPlan_Click(object?s,EventArgs e)=>await Busy(async ct=>{var a=Access();_lastPlan=await new MdbBulkSchemaV20Service(_factory.Get(DatabaseKind.Access)).BuildAddColumnPlanAsync(a,Tables(),txtColumn.Text,txtType.Text,chkNullable.Checked,txtDefault.Text,ct);Output(MdbBulkSchemaV20Service.Script(_lastPlan));});
/// <summary>
/// Index, primary-key and foreign-key plans act on the single table chosen by Table(). The column
/// lists are passed on as the raw text typed in the box.
/// </summary>
async void btnIndexPlan_Click(object?s,EventArgs e)=>await Busy(async ct=>{var a=Access();_lastPlan=await new MdbBulkSchemaV20Service(_factory.Get(DatabaseKind.Access)).BuildIndexPlanAsync(a,Table(),txtConstraint.Text,txtColumns.Text,chkUnique.Checked,ct);Output(MdbBulkSchemaV20Service.Script(_lastPlan));});
async void btnPkPlan_Click(object?s,EventArgs e)=>await Busy(async ct=>{var a=Access();_lastPlan=await new MdbBulkSchemaV20Service(_factory.Get(DatabaseKind.Access)).BuildPrimaryKeyPlanAsync(a,Table(),txtConstraint.Text,txtColumns.Text,ct);Output(MdbBulkSchemaV20Service.Script(_lastPlan));});
async void btnFkPlan_Click(object?s,EventArgs e)=>await Busy(async ct=>{var a=Access();_lastPlan=await new MdbBulkSchemaV20Service(_factory.Get(DatabaseKind.Access)).BuildForeignKeyPlanAsync(a,Table(),txtConstraint.Text,txtColumns.Text,txtRefTable.Text,txtRefColumns.Text,ct);Output(MdbBulkSchemaV20Service.Script(_lastPlan));});
/// <summary>
/// The transform plan goes into the same _lastPlan and is scripted by the bulk schema service, so
/// the same execute button runs it.
/// </summary>
async void btnTransformPlan_Click(object?s,EventArgs e)=>await Busy(async ct=>{var a=Access();_lastPlan=await new MdbColumnDataTransformV20Service(_factory.Get(DatabaseKind.Access)).BuildAsync(a,Table(),txtTransformColumn.Text,chkTrim.Checked,chkUpper.Checked,chkLower.Checked,txtFind.Text,txtReplace.Text,txtPrefix.Text,txtSuffix.Text,txtFillNull.Text,ct);Output(MdbBulkSchemaV20Service.Script(_lastPlan));});
/// <summary>
/// Execution needs a built plan and a Yes answer. Access() is read again inside Busy, and any
/// selection change empties _lastPlan, so the plan runs against the connection it was built for.
/// _lastPlan is kept after a run, so the same plan can be executed again.
/// </summary>
async void btnExecutePlan_Click(object?s,EventArgs e){if(_lastPlan.Count==0){MessageBox.Show(this,"Build a plan first.");return;}if(MessageBox.Show(this,"This changes MDB schema/data. A safety backup will be created first. Continue?","Execute v2.0 plan",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;await Busy(async ct=>{await new MdbBulkSchemaV20Service(_factory.Get(DatabaseKind.Access)).ExecuteAsync(Access(),_lastPlan,true,ct);Output("Plan executed successfully.\r\n\r\n"+MdbBulkSchemaV20Service.Script(_lastPlan));});}
/// <summary>
/// numSample sets how many rows are sampled per table. Each result line pads the status to 8
/// characters and the table name to 28, both left-aligned, so the columns line up.
/// </summary>
async void btnSyncPreview_Click(object?s,EventArgs e)=>await Busy(async ct=>{var (src,dst)=Pair();var rows=await new MdbTwoWaySyncV20Service(_factory).PreviewAsync(src,dst,Tables(),(int)numSample.Value,ct);Output(string.Join(Environment.NewLine,rows.Select(x=>$"{x.Status,-8} | {x.Table,-28} | rows {x.SourceRows}->{x.TargetRows} | missing target={x.MissingOnTarget}, target-only={x.TargetOnly}, different={x.Different}")));});
async void btnSyncForward_Click(object?s,EventArgs e)=>await RunSync(false);
async void btnSyncReverse_Click(object?s,EventArgs e)=>await RunSync(true);
/// <summary>
/// The Progress object is created on the UI thread, so its callbacks are posted back there and may
/// append to txtOutput. Text is appended here rather than replaced, so the DONE totals follow the
/// progress lines. The reverse flag only chooses which service method runs; both get the same pair,
/// tables and options.
/// </summary>
async Task RunSync(bool reverse)=>await Busy(async ct=>{var (src,dst)=Pair();var opt=Options();var prog=new Progress<DatabaseConversionProgress>(p=>txtOutput.AppendText($"{Environment.NewLine}{p.Table} | {p.Stage} | {p.Message}"));var s=new MdbTwoWaySyncV20Service(_factory);DatabaseConversionSummary r=reverse?await s.SyncTargetToSourceAsync(src,dst,Tables(),opt,prog,ct):await s.SyncSourceToTargetAsync(src,dst,Tables(),opt,prog,ct);txtOutput.AppendText($"{Environment.NewLine}DONE: copied={r.RowsCopied}, updated={r.RowsUpdated}, skipped={r.RowsSkipped}, failed tables={r.TablesFailed}");});
/// <summary>
/// The delete preview covers a single table and only shows the SQL text.
/// </summary>
async void btnDeletePreview_Click(object?s,EventArgs e)=>await Busy(async ct=>{var (src,dst)=Pair();Output(await new MdbTwoWaySyncV20Service(_factory).BuildDeletePreviewSqlAsync(src,dst,Table(),ct));});
/// <summary>
/// A blank name is saved as "Default", and other names are trimmed. Pair() throws when source or
/// target is unset, and this handler is not wrapped in Busy.
/// </summary>
void btnSaveProfile_Click(object?s,EventArgs e){var (src,dst)=Pair();_profiles.Save(new MdbV20MigrationProfile{Name=string.IsNullOrWhiteSpace(txtProfile.Text)?"Default":txtProfile.Text.Trim(),SourceConnectionId=src.Id,TargetConnectionId=dst.Id,Tables=Tables().ToList(),NormalizeUnicode=chkUnicode.Checked,TrimText=chkSyncTrim.Checked,EmptyToNull=chkEmptyNull.Checked,MaxBlobMb=(int)numBlobMb.Value,EnableResume=chkResume.Checked,ContinueOnError=chkContinue.Checked,BatchSize=(int)numBatch.Value});ReloadProfiles();Output("Migration profile saved.");}
/// <summary>
/// Stored values are clamped into each control's Minimum..Maximum before being assigned, since
/// NumericUpDown throws on an out-of-range Value. Table checks are matched by name ignoring case,
/// and only against the listed tables, reloaded first when the profile names another source, so a
/// profile table missing from that source is silently left out.
/// </summary>
async void btnLoadProfile_Click(object?s,EventArgs e){if(cboProfiles.SelectedItem is not string n)return;var p=_profiles.Load(n);if(p==null)return;txtProfile.Text=p.Name;var old=cboSource.SelectedItem;cboSource.SelectedIndexChanged-=cboSource_SelectedIndexChanged;SelectConnection(cboSource,p.SourceConnectionId);cboSource.SelectedIndexChanged+=cboSource_SelectedIndexChanged;if(cboSource.SelectedItem!=old)await LoadTables();SelectConnection(cboTarget,p.TargetConnectionId);for(int i=0;i<lstTables.Items.Count;i++)lstTables.SetItemChecked(i,p.Tables.Contains(lstTables.Items[i].ToString()!,StringComparer.OrdinalIgnoreCase));chkUnicode.Checked=p.NormalizeUnicode;chkSyncTrim.Checked=p.TrimText;chkEmptyNull.Checked=p.EmptyToNull;numBlobMb.Value=Math.Clamp(p.MaxBlobMb,(int)numBlobMb.Minimum,(int)numBlobMb.Maximum);chkResume.Checked=p.EnableResume;chkContinue.Checked=p.ContinueOnError;numBatch.Value=Math.Clamp(p.BatchSize,(int)numBatch.Minimum,(int)numBatch.Maximum);Output("Migration profile loaded: "+p.Name);}
/// <summary>
/// Nothing happens unless a profile name is selected; the list is rebuilt afterwards.
/// </summary>
void btnDeleteProfile_Click(object?s,EventArgs e){if(cboProfiles.SelectedItem is string n){_profiles.Delete(n);ReloadProfiles();}}
/// <summary>
/// Access() is called inside Busy, so a missing Access selection shows up through Busy's error
/// message. The dialog object stays alive until the awaited work ends, so FileName remains
/// readable.
/// </summary>
async void btnVerifyBlob_Click(object?s,EventArgs e){using var d=new OpenFileDialog{Filter="BLOB manifest JSON (*.json)|*.json"};if(d.ShowDialog(this)!=DialogResult.OK)return;await Busy(async ct=>Output(await new MdbBlobRestoreV20Service(_factory.Get(Access().Kind)).VerifyV18ManifestAsync(d.FileName,ct)));}
/// <summary>
/// The file is picked before the confirmation appears. txtBlobPk names the key column used to match
/// manifest entries to rows, and the returned count is the number of rows updated.
/// </summary>
async void btnRestoreBlob_Click(object?s,EventArgs e){using var d=new OpenFileDialog{Filter="BLOB manifest JSON (*.json)|*.json"};if(d.ShowDialog(this)!=DialogResult.OK)return;if(MessageBox.Show(this,"Restore BLOB files into the selected MDB using the PK column? A backup will be created first.","BLOB Restore",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;await Busy(async ct=>{int n=await new MdbBlobRestoreV20Service(_factory.Get(DatabaseKind.Access)).RestoreV18ManifestAsync(Access(),d.FileName,txtBlobPk.Text,true,ct);Output($"BLOB restore completed. Updated rows: {n}");});}
/// <summary>
/// The default file name carries a local timestamp. The row limit comes from numExportRows, and the
/// service returns the path it wrote, which is then shown.
/// </summary>
async void btnExportBundle_Click(object?s,EventArgs e){using var d=new SaveFileDialog{Filter="MDB Migration Bundle (*.zip)|*.zip",FileName="mdb_migration_bundle_v20_"+DateTime.Now.ToString("yyyyMMdd_HHmmss")+".zip"};if(d.ShowDialog(this)!=DialogResult.OK)return;await Busy(async ct=>{if(cboSource.SelectedItem is not DatabaseConnectionInfo src)throw new InvalidOperationException("Select source.");var p=await new MdbPortableExportV20Service(_factory).ExportAsync(src,Tables(),d.FileName,(int)numExportRows.Value,ct);Output("Portable export bundle created: "+p);});}
/// <summary>
/// Opens the earlier window modally with the same factory and connection list.
/// </summary>
void btnOpenV19_Click(object?s,EventArgs e){using var f=new MdbMigrationCenterV19Form(_factory,_connections);f.ShowDialog(this);}
/// <summary>
/// Cancel only signals the token; Busy catches the resulting OperationCanceledException. _cts is
/// null while idle, so clicking then does nothing.
/// </summary>
void btnCancel_Click(object?s,EventArgs e)=>_cts?.Cancel();
(DatabaseConnectionInfo,DatabaseConnectionInfo) Pair()=>(cboSource.SelectedItem as DatabaseConnectionInfo ?? throw new InvalidOperationException("Select source."),cboTarget.SelectedItem as DatabaseConnectionInfo ?? throw new InvalidOperationException("Select target."));
/// <summary>
/// Sync options rebuilt from the controls on every run. MaxBlobBytes converts megabytes to bytes,
/// e.g. 5 MB gives 5*1024*1024 = 5242880. The blob control tops out at 2048, and 2048 MB comes to
/// 2147483648, one past int.MaxValue, so the multiply is done in long. A value of 0 is labelled
/// unlimited in the UI.
/// </summary>
DatabaseConversionOptions Options()=>new(){CreateMissingTables=true,CopyData=true,CopyIndexes=true,CopyForeignKeys=true,PreservePrimaryKey=true,PreserveNullability=true,PreserveDefaults=true,VerifySampleChecksum=true,ChecksumSampleRows=(int)numSample.Value,ContinueOnError=chkContinue.Checked,BatchSize=(int)numBatch.Value,RetryCount=2,OrderTablesByForeignKeys=true,EnableResumeCheckpoint=chkResume.Checked,NormalizeUnicodeText=chkUnicode.Checked,TrimTextValues=chkSyncTrim.Checked,EmptyStringToNull=chkEmptyNull.Checked,MaxBlobBytes=(long)numBlobMb.Value*1024*1024,ValidateSchemaAfterCopy=true};
/// <summary>
/// Assigning a new list each time makes the bound combo box show the current names.
/// </summary>
void ReloadProfiles()=>cboProfiles.DataSource=_profiles.Names().ToList();
/// <summary>
/// Connections are matched by Id; when no item matches, the current selection is left unchanged.
/// </summary>
static void SelectConnection(ComboBox box,Guid id){for(int i=0;i<box.Items.Count;i++)if(box.Items[i] is DatabaseConnectionInfo c&&c.Id==id){box.SelectedIndex=i;return;}}
/// <summary>
/// Replaces the whole output text, unlike the error, cancel and progress lines, which append.
/// </summary>
void Output(string s)=>txtOutput.Text=s;
/// <summary>
/// A click made while an operation is running is ignored without notice. The finally block always
/// disposes and clears _cts and resets the Cancel button and wait cursor, so a failure or
/// cancellation leaves the form ready for the next action. Errors show their message in a box, and
/// the full exception text is appended to the output.
/// </summary>
async Task Busy(Func<CancellationToken,Task> a){if(_cts!=null)return;_cts=new();btnCancel.Enabled=true;UseWaitCursor=true;try{await a(_cts.Token);}catch(OperationCanceledException){txtOutput.AppendText(Environment.NewLine+"CANCELLED");}catch(Exception ex){MessageBox.Show(this,ex.Message,"MDB Migration Center v2.0");txtOutput.AppendText(Environment.NewLine+"ERROR: "+ex);}finally{_cts.Dispose();_cts=null;btnCancel.Enabled=false;UseWaitCursor=false;}}}
