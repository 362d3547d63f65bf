/*
 * A Windows Forms dialog for working with Access databases: the user picks an Access connection, a
 * source and a target, and checks tables, then builds and runs schema plans, saves or loads
 * migration rules, verifies, syncs, and writes rollback or portable ZIP files through service
 * classes. Table checks come from ReloadTables, which reads the source connection, and Tables()
 * passes the checked names to every service. Each async action runs through Busy, which shares one
 * cancellation source with the Cancel button. Plan buttons store a plan in _schemaPlan and print
 * it as a script; the plan runs only after Execute is confirmed.
 */
using TordeRa.Core;
using TordeRa.Models;
using TordeRa.Services;
using System.Data;
namespace TordeRa.Forms;
/// <summary>
/// Services are created per click; the form itself keeps only the rules service, the current plan
/// and the running operation's token.
/// </summary>
public class MdbMigrationCenterV21Form:Form{
 /// <summary>
 /// _cts is non-null only while Busy runs an action; _schemaPlan holds the last built plan and is
 /// cleared when the Access selection changes.
 /// </summary>
 private readonly DatabaseProviderFactory _factory;private readonly List<DatabaseConnectionInfo> _connections;private readonly MdbMigrationRulesV21Service _rules=new();private CancellationTokenSource? _cts;private List<MdbV21SchemaAction> _schemaPlan=new();
 public MdbMigrationCenterV21Form(DatabaseProviderFactory factory,IEnumerable<DatabaseConnectionInfo> connections){_factory=factory;_connections=connections.ToList();InitializeComponent();Bind();}
 /// <summary>
 /// The target defaults to the second connection when there is more than one, so source and target
 /// start out different; the plan-reset handler is attached after the first binding.
 /// </summary>
 private void Bind(){cboAccess.DataSource=_connections.Where(x=>x.Kind==DatabaseKind.Access).ToList();cboSource.DataSource=_connections.ToList();cboTarget.DataSource=_connections.ToList();if(cboTarget.Items.Count>1)cboTarget.SelectedIndex=1;ReloadRules();cboAccess.SelectedIndexChanged+=(_,_)=>_schemaPlan=new();}
 /// <summary>
 /// Only Access-kind connections are listed, so this throws when none exist; inside Busy the
 /// message is shown in a dialog.
 /// </summary>
 private DatabaseConnectionInfo Access()=>cboAccess.SelectedItem as DatabaseConnectionInfo??throw new InvalidOperationException("Open/select an MDB/ACCDB connection first.");
 private (DatabaseConnectionInfo s,DatabaseConnectionInfo t) Pair()=>(cboSource.SelectedItem as DatabaseConnectionInfo??throw new InvalidOperationException("Select source."),cboTarget.SelectedItem as DatabaseConnectionInfo??throw new InvalidOperationException("Select target."));
 /// <summary>
 /// Returns an empty list when nothing is checked, and services receive it as is.
 /// </summary>
 private IReadOnlyList<string>Tables()=>lstTables.CheckedItems.Cast<object>().Select(x=>x.ToString()!).ToList();
 /// <summary>
 /// Runs outside Busy, so it is neither guarded nor cancellable; on failure the old table list is
 /// kept. Objects whose Type contains "table" in any case are listed sorted and pre-checked.
 /// </summary>
 private async Task ReloadTables(){if(cboSource.SelectedItem is not DatabaseConnectionInfo c)return;IReadOnlyList<DatabaseObjectInfo> objs;try{objs=await _factory.Get(c.Kind).GetObjectsAsync(c);}catch(Exception ex){MessageBox.Show(this,ex.Message,"MDB Migration Center v2.1");txtOutput.AppendText(Environment.NewLine+"ERROR: "+ex);return;}lstTables.Items.Clear();foreach(var t in objs.Where(x=>x.Type.Contains("table",StringComparison.OrdinalIgnoreCase)).Select(x=>x.Name).OrderBy(x=>x))lstTables.Items.Add(t,true);}
 private async void cboSource_SelectedIndexChanged(object? s,EventArgs e)=>await ReloadTables();
 private async void btnReload_Click(object? s,EventArgs e)=>await ReloadTables();
 /// <summary>
 /// The add plan comes from the v2.0 service and is copied field by field into v2.1 actions, so
 /// scripting and execution share one path.
 /// </summary>
 private async void btnAddPlan_Click(object? s,EventArgs e){await Busy(async ct=>{var old=await new MdbBulkSchemaV20Service(_factory.Get(DatabaseKind.Access)).BuildAddColumnPlanAsync(Access(),Tables(),txtColumn.Text,txtType.Text,chkNullable.Checked,txtDefault.Text,ct);_schemaPlan=old.Select(x=>new MdbV21SchemaAction(x.Table,x.Operation,x.Sql,x.Risk,x.Notes)).ToList();Output(MdbSchemaBatchV21Service.ToScript(_schemaPlan));});}
 /// <summary>
 /// The plan is assigned only after the build succeeds, so a failed build leaves the previous plan
 /// in place.
 /// </summary>
 private async void btnDropPlan_Click(object? s,EventArgs e){await Busy(async ct=>{_schemaPlan=await new MdbSchemaBatchV21Service(_factory.Get(DatabaseKind.Access)).BuildDropColumnPlanAsync(Access(),Tables(),txtColumn.Text,ct);Output(MdbSchemaBatchV21Service.ToScript(_schemaPlan));});}
 private async void btnRenamePlan_Click(object? s,EventArgs e){await Busy(async ct=>{_schemaPlan=await new MdbSchemaBatchV21Service(_factory.Get(DatabaseKind.Access)).BuildRenamePlansAsync(Access(),Tables(),txtColumn.Text,txtNewColumn.Text,ct);Output(MdbSchemaBatchV21Service.ToScript(_schemaPlan));});}
 private async void btnFillNullPlan_Click(object? s,EventArgs e){await Busy(async ct=>{_schemaPlan=await new MdbSchemaBatchV21Service(_factory.Get(DatabaseKind.Access)).BuildFillNullPlanAsync(Access(),Tables(),txtColumn.Text,txtFillExpression.Text,ct);Output(MdbSchemaBatchV21Service.ToScript(_schemaPlan));});}
 /// <summary>
 /// An empty plan stops before the prompt; the true argument goes with the backup promised in the
 /// confirmation text.
 /// </summary>
 private async void btnExecutePlan_Click(object? s,EventArgs e){if(_schemaPlan.Count==0){MessageBox.Show(this,"Build a schema plan first.");return;}if(MessageBox.Show(this,"Execute this MDB schema/data plan? A safety backup will be created first.","MDB v2.1",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;await Busy(async ct=>{await new MdbSchemaBatchV21Service(_factory.Get(DatabaseKind.Access)).ExecuteAsync(Access(),_schemaPlan,true,ct);Output("Plan executed with safety backup.\r\n\r\n"+MdbSchemaBatchV21Service.ToScript(_schemaPlan));});}
 /// <summary>
 /// A blank rule name is saved as "Default"; the batch and blob values are taken as whole numbers
 /// from the spin boxes.
 /// </summary>
 private void btnSaveRule_Click(object? s,EventArgs e){var(src,tgt)=Pair();var r=new MdbV21MigrationRule{Name=string.IsNullOrWhiteSpace(txtRuleName.Text)?"Default":txtRuleName.Text.Trim(),SourceConnectionId=src.Id,TargetConnectionId=tgt.Id,Tables=Tables().ToList(),Column=txtRuleColumn.Text,Transform=cboTransform.Text,Find=txtFind.Text,Replace=txtReplace.Text,NormalizeUnicode=chkUnicode.Checked,TrimText=chkTrim.Checked,EmptyToNull=chkEmptyNull.Checked,BatchSize=(int)numBatch.Value,MaxBlobMb=(int)numBlob.Value,ContinueOnError=chkContinue.Checked,EnableResume=chkResume.Checked,DetectDeletes=chkDetectDeletes.Checked};_rules.Save(r);ReloadRules();Output("Migration Rule v2.1 saved: "+r.Name);}
 /// <summary>
 /// The source handler is detached while selecting so the change does not start a reload, then
 /// tables reload once only if the selection actually changed; checks are applied afterwards so
 /// they match the fresh list. Saved sizes are clamped to the spin-box ranges, so a batch size of
 /// 20000 becomes 10000. Names not in the list are ignored, and matching ignores case.
 /// </summary>
 private async void btnLoadRule_Click(object? s,EventArgs e){if(cboRules.SelectedItem is not string n)return;var r=_rules.Load(n);if(r==null)return;txtRuleName.Text=r.Name;var old=cboSource.SelectedItem;cboSource.SelectedIndexChanged-=cboSource_SelectedIndexChanged;SelectConnection(cboSource,r.SourceConnectionId);cboSource.SelectedIndexChanged+=cboSource_SelectedIndexChanged;if(cboSource.SelectedItem!=old)await ReloadTables();SelectConnection(cboTarget,r.TargetConnectionId);txtRuleColumn.Text=r.Column??"";cboTransform.Text=r.Transform;txtFind.Text=r.Find??"";txtReplace.Text=r.Replace??"";chkUnicode.Checked=r.NormalizeUnicode;chkTrim.Checked=r.TrimText;chkEmptyNull.Checked=r.EmptyToNull;chkContinue.Checked=r.ContinueOnError;chkResume.Checked=r.EnableResume;chkDetectDeletes.Checked=r.DetectDeletes;numBatch.Value=Math.Clamp(r.BatchSize,(int)numBatch.Minimum,(int)numBatch.Maximum);numBlob.Value=Math.Clamp(r.MaxBlobMb,(int)numBlob.Minimum,(int)numBlob.Maximum);for(int i=0;i<lstTables.Items.Count;i++)lstTables.SetItemChecked(i,r.Tables.Contains(lstTables.Items[i].ToString()!,StringComparer.OrdinalIgnoreCase));Output("Rule loaded: "+r.Name);}
 private void btnDeleteRule_Click(object? s,EventArgs e){if(cboRules.SelectedItem is string n){_rules.Delete(n);ReloadRules();}}
 /// <summary>
 /// One line per table, with the status padded to 8 characters and the table name to 28, so the
 /// columns line up in the Consolas output box.
 /// </summary>
 private async void btnVerify_Click(object? s,EventArgs e){await Busy(async ct=>{var(a,b)=Pair();var rows=await new MdbVerificationV21Service(_factory).VerifyAsync(a,b,Tables(),(int)numSample.Value,ct);Output(string.Join(Environment.NewLine,rows.Select(x=>$"{x.Status,-8} | {x.Table,-28} | rows {x.SourceRows}->{x.TargetRows} | missing={x.MissingOnTarget}, target-only={x.TargetOnly}, different={x.Different}")));});}
 private async void btnDeletePreview_Click(object? s,EventArgs e){await Busy(async ct=>{var(a,b)=Pair();Output(await new MdbVerificationV21Service(_factory).BuildDeletePreviewAsync(a,b,Tables(),ct));});}
 private async void btnSyncForward_Click(object? s,EventArgs e)=>await RunSync(false);
 private async void btnSyncReverse_Click(object? s,EventArgs e)=>await RunSync(true);
 /// <summary>
 /// Progress captures the UI context when it is created, so each progress line is appended on the
 /// UI thread. Both directions receive source and target in the same order; reverse only picks the
 /// method.
 /// </summary>
 private async Task RunSync(bool reverse){await Busy(async ct=>{var(src,tgt)=Pair();var opt=Options();var p=new Progress<DatabaseConversionProgress>(p=>txtOutput.AppendText($"{Environment.NewLine}{p.Table} | {p.Stage} | {p.Message}"));var sync=new MdbTwoWaySyncV20Service(_factory);var r=reverse?await sync.SyncTargetToSourceAsync(src,tgt,Tables(),opt,p,ct):await sync.SyncSourceToTargetAsync(src,tgt,Tables(),opt,p,ct);txtOutput.AppendText($"{Environment.NewLine}DONE: copied={r.RowsCopied}, updated={r.RowsUpdated}, skipped={r.RowsSkipped}, failed={r.TablesFailed}");});}
 /// <summary>
 /// The file dialog opens before Busy, so cancelling it starts nothing. Only the source connection
 /// is used, and the row limit comes from the export spin box.
 /// </summary>
 private async void btnRollbackBundle_Click(object? s,EventArgs e){using var d=new SaveFileDialog{Filter="Rollback ZIP (*.zip)|*.zip",FileName="mdb_rollback_v21_"+DateTime.Now.ToString("yyyyMMdd_HHmmss")+".zip"};if(d.ShowDialog(this)!=DialogResult.OK)return;await Busy(async ct=>{var(a,_)=Pair();var p=await new MdbRollbackBundleV21Service(_factory).CreateAsync(a,Tables(),d.FileName,(int)numExportRows.Value,ct);Output("Rollback bundle created: "+p);});}
 /// <summary>
 /// Verification runs synchronously outside Busy, and its text replaces the output.
 /// </summary>
 private void btnVerifyRollback_Click(object? s,EventArgs e){using var d=new OpenFileDialog{Filter="Rollback ZIP (*.zip)|*.zip"};if(d.ShowDialog(this)!=DialogResult.OK)return;Output(new MdbRollbackBundleV21Service(_factory).Verify(d.FileName));}
 private async void btnPortableExport_Click(object? s,EventArgs e){using var d=new SaveFileDialog{Filter="Portable Migration ZIP (*.zip)|*.zip",FileName="mdb_portable_v21_"+DateTime.Now.ToString("yyyyMMdd_HHmmss")+".zip"};if(d.ShowDialog(this)!=DialogResult.OK)return;await Busy(async ct=>{var(a,_)=Pair();var p=await new MdbPortableExportV20Service(_factory).ExportAsync(a,Tables(),d.FileName,(int)numExportRows.Value,ct);Output("Portable migration export created: "+p);});}
 /// <summary>
 /// The v2.0 form opens modally on the same factory and connections and is disposed when it closes.
 /// </summary>
 private void btnOpenV20_Click(object? s,EventArgs e){using var f=new MdbMigrationCenterV20Form(_factory,_connections);f.ShowDialog(this);}
 /// <summary>
 /// This only signals the token; when no action is running, _cts is null and the click does
 /// nothing.
 /// </summary>
 private void btnCancel_Click(object? s,EventArgs e)=>_cts?.Cancel();
 /// <summary>
 /// MaxBlobBytes is the MB value times 1024*1024. For example, 5 MB gives 5242880 bytes, and 0
 /// passes through as 0, which the label calls unlimited. RetryCount and the copy/preserve/validate
 /// switches are fixed here; the checkboxes, numeric boxes and the rule's column transform feed
 /// user choices in.
 /// </summary>
 private DatabaseConversionOptions Options()=>new(){CreateMissingTables=true,CopyData=true,CopyIndexes=true,CopyForeignKeys=true,PreservePrimaryKey=true,PreserveNullability=true,PreserveDefaults=true,VerifySampleChecksum=true,ChecksumSampleRows=(int)numSample.Value,ContinueOnError=chkContinue.Checked,BatchSize=(int)numBatch.Value,RetryCount=2,OrderTablesByForeignKeys=true,EnableResumeCheckpoint=chkResume.Checked,NormalizeUnicodeText=chkUnicode.Checked,TrimTextValues=chkTrim.Checked,EmptyStringToNull=chkEmptyNull.Checked,MaxBlobBytes=(long)numBlob.Value*1024*1024,ValidateSchemaAfterCopy=true,ColumnRule=new(){Column=txtRuleColumn.Text,Transform=cboTransform.Text,Find=txtFind.Text,Replace=txtReplace.Text}};
 /// <summary>
 /// Rebinding the rule list resets its selection.
 /// </summary>
 private void ReloadRules(){cboRules.DataSource=_rules.Names().ToList();}
 /// <summary>
 /// A linear search by Id; when no connection matches, the current selection stays.
 /// </summary>
 private static void SelectConnection(ComboBox box,Guid id){for(int i=0;i<box.Items.Count;i++)if(box.Items[i]is DatabaseConnectionInfo c&&c.Id==id){box.SelectedIndex=i;return;}}
 /// <summary>
 /// Replaces all output text, while progress, errors and cancellation append to it.
 /// </summary>
 private void Output(string s)=>txtOutput.Text=s;
 /// <summary>
 /// A second action started while one is running returns at once without running. Cancellation
 /// appends CANCELLED; any other exception shows its message and appends the full text. The finally
 /// block always disposes and clears _cts, so the next action can start.
 /// </summary>
 private async Task Busy(Func<CancellationToken,Task> action){if(_cts!=null)return;_cts=new CancellationTokenSource();btnCancel.Enabled=true;UseWaitCursor=true;try{await action(_cts.Token);}catch(OperationCanceledException){txtOutput.AppendText(Environment.NewLine+"CANCELLED");}catch(Exception ex){MessageBox.Show(this,ex.Message,"MDB Migration Center v2.1");txtOutput.AppendText(Environment.NewLine+"ERROR: "+ex);}finally{_cts.Dispose();_cts=null;btnCancel.Enabled=false;UseWaitCursor=false;}}
 /// <summary>
 /// Only the components container is disposed here; child controls are released through the base
 /// Form.
 /// </summary>
 private System.ComponentModel.IContainer? components=null;protected override void Dispose(bool disposing){if(disposing)components?.Dispose();base.Dispose(disposing);}
 /// <summary>
 /// The null! initialisers satisfy nullable analysis; InitializeComponent assigns every one of
 /// these before Bind runs.
 /// </summary>
 private ComboBox cboAccess=null!,cboSource=null!,cboTarget=null!,cboRules=null!,cboTransform=null!;private CheckedListBox lstTables=null!;private TextBox txtColumn=null!,txtNewColumn=null!,txtType=null!,txtDefault=null!,txtFillExpression=null!,txtRuleName=null!,txtRuleColumn=null!,txtFind=null!,txtReplace=null!,txtOutput=null!;private CheckBox chkNullable=null!,chkUnicode=null!,chkTrim=null!,chkEmptyNull=null!,chkContinue=null!,chkResume=null!,chkDetectDeletes=null!;private NumericUpDown numBatch=null!,numBlob=null!,numSample=null!,numExportRows=null!;private Button btnReload=null!,btnAddPlan=null!,btnDropPlan=null!,btnRenamePlan=null!,btnFillNullPlan=null!,btnExecutePlan=null!,btnSaveRule=null!,btnLoadRule=null!,btnDeleteRule=null!,btnVerify=null!,btnDeletePreview=null!,btnSyncForward=null!,btnSyncReverse=null!,btnRollbackBundle=null!,btnVerifyRollback=null!,btnPortableExport=null!,btnOpenV20=null!,btnCancel=null!;
 /// <summary>
 /// Builds a six-column top row that alternates 70-pixel label columns with percentage-width field
 /// columns. Because docking works in reverse order of addition, the filling split container is
 /// added first and so fills the space left by the bottom and top panels. Event handlers are
 /// attached last, after every control exists.
 /// </summary>
 private void InitializeComponent(){
 components=new System.ComponentModel.Container();Text="MDB Migration Center v2.1 - Schema Rules / Sync / Rollback";StartPosition=FormStartPosition.CenterParent;Size=new Size(1420,920);MinimumSize=new Size(1200,780);var top=new TableLayoutPanel{Dock=DockStyle.Top,Height=70,ColumnCount=6,Padding=new Padding(8)};for(int i=0;i<6;i++)top.ColumnStyles.Add(i%2==0?new ColumnStyle(SizeType.Absolute,70f):new ColumnStyle(SizeType.Percent,33.33f));
 top.Controls.Add(new Label{Text="MDB",AutoSize=true},0,0);cboAccess=new ComboBox{Dock=DockStyle.Fill,DropDownStyle=ComboBoxStyle.DropDownList};top.Controls.Add(cboAccess,1,0);top.Controls.Add(new Label{Text="Source",AutoSize=true},2,0);cboSource=new ComboBox{Dock=DockStyle.Fill,DropDownStyle=ComboBoxStyle.DropDownList};top.Controls.Add(cboSource,3,0);top.Controls.Add(new Label{Text="Target",AutoSize=true},4,0);cboTarget=new ComboBox{Dock=DockStyle.Fill,DropDownStyle=ComboBoxStyle.DropDownList};top.Controls.Add(cboTarget,5,0);
 var split=new SplitContainer{Dock=DockStyle.Fill,Orientation=Orientation.Vertical,Size=new Size(1390,810),Panel1MinSize=420,Panel2MinSize=650,SplitterDistance=500};var tables=new Panel{Dock=DockStyle.Fill};lstTables=new CheckedListBox{Dock=DockStyle.Fill,CheckOnClick=true};btnReload=Btn("Reload Tables");btnReload.Dock=DockStyle.Top;tables.Controls.Add(lstTables);tables.Controls.Add(btnReload);split.Panel1.Controls.Add(tables);
 var tabs=new TabControl{Dock=DockStyle.Fill};var tSchema=new TabPage("MDB Schema Batch");var tRules=new TabPage("Migration Rules");var tSync=new TabPage("Sync / Verify");var tExport=new TabPage("Export / Rollback");
 var flowSchema=Flow();txtColumn=Box("Column",180);txtNewColumn=Box("NewColumn",180);txtType=Box("TEXT(255)",180);txtDefault=Box("",180);txtFillExpression=Box("0",180);chkNullable=Check("Nullable",true);btnAddPlan=Btn("Bulk ADD Column Plan");btnDropPlan=Btn("Bulk DROP Column Plan");btnRenamePlan=Btn("Bulk Safe Rename Plan");btnFillNullPlan=Btn("Fill NULL Plan");btnExecutePlan=Btn("EXECUTE PLAN (backup first)");flowSchema.Controls.AddRange(new Control[]{Lbl("Batch MDB column operations"),txtColumn,txtNewColumn,txtType,txtDefault,chkNullable,btnAddPlan,btnDropPlan,btnRenamePlan,Lbl("Fill NULL expression"),txtFillExpression,btnFillNullPlan,btnExecutePlan});tSchema.Controls.Add(flowSchema);
 var flowRules=Flow();txtRuleName=Box("My v2.1 rule",220);cboRules=new ComboBox{Width=260,DropDownStyle=ComboBoxStyle.DropDownList};txtRuleColumn=Box("Column",180);cboTransform=new ComboBox{Width=180,DropDownStyle=ComboBoxStyle.DropDownList};cboTransform.Items.AddRange(new object[]{"None","Trim","Upper","Lower","Replace","Prefix","Suffix"});cboTransform.SelectedIndex=0;txtFind=Box("Find",150);txtReplace=Box("Replace",150);chkUnicode=Check("Unicode NFC",true);chkTrim=Check("Trim text");chkEmptyNull=Check("Empty -> NULL");chkResume=Check("Resume checkpoint",true);chkContinue=Check("Continue on table error",true);chkDetectDeletes=Check("Detect deletes/tombstones",true);numBatch=Num(500,1,10000);numBlob=Num(0,0,2048);btnSaveRule=Btn("Save Rule");btnLoadRule=Btn("Load Rule");btnDeleteRule=Btn("Delete Rule");flowRules.Controls.AddRange(new Control[]{Lbl("Reusable Migration Rules"),txtRuleName,cboRules,txtRuleColumn,cboTransform,txtFind,txtReplace,chkUnicode,chkTrim,chkEmptyNull,chkResume,chkContinue,chkDetectDeletes,Lbl("Batch size"),numBatch,Lbl("BLOB guard MB (0=unlimited)"),numBlob,btnSaveRule,btnLoadRule,btnDeleteRule});tRules.Controls.Add(flowRules);
 var flowSync=Flow();numSample=Num(300,1,5000);btnVerify=Btn("Post-Sync Verification");btnDeletePreview=Btn("Tombstone/Delete SQL Preview");btnSyncForward=Btn("Sync Source -> Target");btnSyncReverse=Btn("Sync Target -> Source");flowSync.Controls.AddRange(new Control[]{Lbl("Verification sample rows"),numSample,btnVerify,btnDeletePreview,btnSyncForward,btnSyncReverse});tSync.Controls.Add(flowSync);
 var flowExport=Flow();numExportRows=Num(10000,1,1000000);btnRollbackBundle=Btn("Create Per-table Rollback Bundle");btnVerifyRollback=Btn("Verify Rollback Bundle");btnPortableExport=Btn("Export Portable Migration ZIP");btnOpenV20=Btn("Open v2.0 Tools");flowExport.Controls.AddRange(new Control[]{Lbl("Max rows/table in portable snapshot"),numExportRows,btnRollbackBundle,btnVerifyRollback,btnPortableExport,btnOpenV20});tExport.Controls.Add(flowExport);
 tabs.TabPages.AddRange(new[]{tSchema,tRules,tSync,tExport});split.Panel2.Controls.Add(tabs);var bottom=new Panel{Dock=DockStyle.Bottom,Height=235,Padding=new Padding(8)};txtOutput=new TextBox{Dock=DockStyle.Fill,Multiline=true,ScrollBars=ScrollBars.Both,WordWrap=false,Font=new Font("Consolas",9)};btnCancel=new Button{Text="Cancel",Dock=DockStyle.Right,Width=90,Enabled=false};bottom.Controls.Add(txtOutput);bottom.Controls.Add(btnCancel);Controls.Add(split);Controls.Add(bottom);Controls.Add(top);
 cboSource.SelectedIndexChanged+=cboSource_SelectedIndexChanged;btnReload.Click+=btnReload_Click;btnAddPlan.Click+=btnAddPlan_Click;btnDropPlan.Click+=btnDropPlan_Click;btnRenamePlan.Click+=btnRenamePlan_Click;btnFillNullPlan.Click+=btnFillNullPlan_Click;btnExecutePlan.Click+=btnExecutePlan_Click;btnSaveRule.Click+=btnSaveRule_Click;btnLoadRule.Click+=btnLoadRule_Click;btnDeleteRule.Click+=btnDeleteRule_Click;btnVerify.Click+=btnVerify_Click;btnDeletePreview.Click+=btnDeletePreview_Click;btnSyncForward.Click+=btnSyncForward_Click;btnSyncReverse.Click+=btnSyncReverse_Click;btnRollbackBundle.Click+=btnRollbackBundle_Click;btnVerifyRollback.Click+=btnVerifyRollback_Click;btnPortableExport.Click+=btnPortableExport_Click;btnOpenV20.Click+=btnOpenV20_Click;btnCancel.Click+=btnCancel_Click;}
 /// <summary>
 /// A top-down, non-wrapping panel that scrolls when its controls overflow.
 /// </summary>
 private static FlowLayoutPanel Flow()=>new FlowLayoutPanel{Dock=DockStyle.Fill,AutoScroll=true,FlowDirection=FlowDirection.TopDown,WrapContents=false,Padding=new Padding(10)};
 /// <summary>
 /// Num sets Minimum and Maximum before Value, because NumericUpDown rejects a Value outside its
 /// current range.
 /// </summary>
 private static Button Btn(string t)=>new(){Text=t,AutoSize=true,MinimumSize=new Size(230,30)};private static TextBox Box(string t,int w)=>new(){Text=t,Width=w};private static CheckBox Check(string t,bool c=false)=>new(){Text=t,Checked=c,AutoSize=true};private static Label Lbl(string t)=>new(){Text=t,AutoSize=true,Font=new Font(SystemFonts.DefaultFont,FontStyle.Bold),Margin=new Padding(3,10,3,3)};private static NumericUpDown Num(decimal v,decimal min,decimal max)=>new(){Minimum=min,Maximum=max,Value=v,Width=120};
}
