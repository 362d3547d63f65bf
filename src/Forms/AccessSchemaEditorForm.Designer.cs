using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TordeRa.Forms;

public partial class AccessSchemaEditorForm
{
    private IContainer? components;
    private ComboBox cboTable = null!;
    private DataGridView gridColumns = null!;
    private DataGridView gridIndexes = null!;
    private DataGridView gridRelations = null!;
    private TextBox txtColumn = null!, txtDefault = null!, txtIndexName = null!, txtIndexColumns = null!, txtPkColumns = null!,
        txtFkName = null!, txtFkColumn = null!, txtRefTable = null!, txtRefColumn = null!, txtNewTable = null!,
        txtNewTableColumns = null!, txtBulkColumns = null!, txtSqlPreview = null!, txtSchemaSummary = null!;
    private TextBox txtAdvancedExpression = null!, txtConstraintName = null!, txtSourceColumn = null!;
    private ComboBox cboType = null!;
    private CheckBox chkNullable = null!, chkUnique = null!, chkCloneData = null!, chkDropOldAfterRename = null!;
    private Button btnRefresh = null!, btnBackupMdb = null!, btnAuditSchema = null!, btnExportTemplate = null!, btnLoadTemplatePlan = null!, btnAdd = null!, btnAutoNumber = null!, btnAlter = null!, btnRenameColumn = null!, btnDrop = null!,
        btnCreateIndex = null!, btnDropIndex = null!, btnAddPk = null!, btnAddFk = null!,
        btnCreateTable = null!, btnCloneTable = null!, btnRenameTablePreview = null!, btnEmptyTable = null!, btnDropTable = null!,
        btnBulkAdd = null!, btnBulkPreview = null!, btnCopyPreview = null!;
    private Button btnAlterAdvanced = null!, btnFillNulls = null!, btnCopyColumn = null!, btnDropConstraint = null!, btnCloneSchema = null!, btnRenameTableExecute = null!;
    private Label lblStatus = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        Text = "Access / MDB Advanced Schema Editor v1.7";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1220, 820);
        MinimumSize = new Size(1000, 680);

        var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 46, Padding = new Padding(8) };
        top.Controls.Add(new Label { Text = "Table", AutoSize = true, Padding = new Padding(0,8,0,0) });
        cboTable = new ComboBox { Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
        btnRefresh = new Button { Text = "Refresh", AutoSize = true };
        btnBackupMdb = new Button { Text = "Backup MDB/ACCDB Now", AutoSize = true };
        btnAuditSchema = new Button { Text = "Audit Schema", AutoSize = true };
        btnExportTemplate = new Button { Text = "Export Schema Template", AutoSize = true };
        btnLoadTemplatePlan = new Button { Text = "Template -> Missing Columns Plan", AutoSize = true };        top.Controls.Add(cboTable); top.Controls.Add(btnRefresh); top.Controls.Add(btnBackupMdb); top.Controls.Add(btnAuditSchema); top.Controls.Add(btnExportTemplate); top.Controls.Add(btnLoadTemplatePlan);

        var tabs = new TabControl { Dock = DockStyle.Fill };

        var tabColumns = new TabPage("Columns");
        gridColumns = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        var columnTools = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 118, Padding = new Padding(8) };
        columnTools.AutoScroll = true;
        txtColumn = new TextBox { Width = 150, PlaceholderText = "Column / new name" };
        cboType = new ComboBox { Width = 170, Text = "TEXT(255)" };
        txtDefault = new TextBox { Width = 130, PlaceholderText = "Default e.g. 0" };
        chkNullable = new CheckBox { Text = "Nullable", Checked = true, AutoSize = true };
        btnAdd = new Button { Text = "Add Column", AutoSize = true };
        btnAutoNumber = new Button { Text = "Add AutoNumber", AutoSize = true };
        btnAlter = new Button { Text = "Alter Type", AutoSize = true };
        btnRenameColumn = new Button { Text = "Rename via Copy", AutoSize = true };
        btnDrop = new Button { Text = "Drop Column", AutoSize = true };
        columnTools.Controls.AddRange(new Control[] { txtColumn, cboType, txtDefault, chkNullable, btnAdd, btnAutoNumber, btnAlter, btnRenameColumn, btnDrop });
        tabColumns.Controls.Add(gridColumns); tabColumns.Controls.Add(columnTools);

        var tabKeys = new TabPage("Indexes / PK / FK");
        var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, Size = new Size(1180, 600), Panel1MinSize = 180, Panel2MinSize = 180, SplitterDistance = 280 };
        gridIndexes = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        var indexTools = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 80, Padding = new Padding(8) };
        indexTools.AutoScroll = true;
        txtIndexName = new TextBox { Width = 150, PlaceholderText = "Index name" };
        txtIndexColumns = new TextBox { Width = 190, PlaceholderText = "col1,col2" };
        chkUnique = new CheckBox { Text = "Unique", AutoSize = true };
        btnCreateIndex = new Button { Text = "Create Index", AutoSize = true };
        btnDropIndex = new Button { Text = "Drop Selected", AutoSize = true };
        txtPkColumns = new TextBox { Width = 170, PlaceholderText = "PK: id,col2" };
        btnAddPk = new Button { Text = "Add PK", AutoSize = true };
        indexTools.Controls.AddRange(new Control[] { txtIndexName, txtIndexColumns, chkUnique, btnCreateIndex, btnDropIndex, txtPkColumns, btnAddPk });
        split.Panel1.Controls.Add(gridIndexes); split.Panel1.Controls.Add(indexTools);
        gridRelations = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        var fkTools = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 78, Padding = new Padding(8) };
        fkTools.AutoScroll = true;
        txtFkName = new TextBox { Width = 130, PlaceholderText = "FK name" };
        txtFkColumn = new TextBox { Width = 130, PlaceholderText = "Local column" };
        txtRefTable = new TextBox { Width = 130, PlaceholderText = "Ref table" };
        txtRefColumn = new TextBox { Width = 130, PlaceholderText = "Ref column" };
        btnAddFk = new Button { Text = "Add Foreign Key", AutoSize = true };
        fkTools.Controls.AddRange(new Control[] { txtFkName, txtFkColumn, txtRefTable, txtRefColumn, btnAddFk });
        split.Panel2.Controls.Add(gridRelations); split.Panel2.Controls.Add(fkTools);
        tabKeys.Controls.Add(split);

        var tabTables = new TabPage("Table Tools");
        var tableTools = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 120, Padding = new Padding(10) };
        tableTools.AutoScroll = true;
        txtNewTable = new TextBox { Width = 180, PlaceholderText = "New / clone table name" };
        txtNewTableColumns = new TextBox { Width = 330, PlaceholderText = "Create columns: ID COUNTER PRIMARY KEY, Name TEXT(255)" };
        chkCloneData = new CheckBox { Text = "Clone data", Checked = true, AutoSize = true };
        btnCreateTable = new Button { Text = "Create Table", AutoSize = true };
        btnCloneTable = new Button { Text = "Clone Current Table", AutoSize = true };
        btnRenameTablePreview = new Button { Text = "Rename Table Preview", AutoSize = true };
        btnEmptyTable = new Button { Text = "Empty Current Table", AutoSize = true };
        btnDropTable = new Button { Text = "Drop Current Table", AutoSize = true };
        tableTools.Controls.AddRange(new Control[] { txtNewTable, txtNewTableColumns, chkCloneData, btnCreateTable, btnCloneTable, btnRenameTablePreview, btnEmptyTable, btnDropTable });
        txtSchemaSummary = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Font = new Font("Consolas", 9), WordWrap = false };
        tabTables.Controls.Add(txtSchemaSummary); tabTables.Controls.Add(tableTools);

        var tabBulk = new TabPage("Bulk Columns / SQL Preview");
        var bulkSplit = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, Size = new Size(1180, 600), Panel1MinSize = 180, Panel2MinSize = 180, SplitterDistance = 280 };
        txtBulkColumns = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, Font = new Font("Consolas", 10), WordWrap = false, Text = "# name|type|nullable|default|autonumber\r\nCode|TEXT(50)|true||false\r\nCreatedAt|DATETIME|true|Now()|false" };
        var bulkTools = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 48, Padding = new Padding(8) };
        btnBulkPreview = new Button { Text = "Preview Bulk ADD", AutoSize = true };
        btnBulkAdd = new Button { Text = "Execute Bulk ADD", AutoSize = true };
        bulkTools.Controls.AddRange(new Control[] { btnBulkPreview, btnBulkAdd });
        bulkSplit.Panel1.Controls.Add(txtBulkColumns); bulkSplit.Panel1.Controls.Add(bulkTools);
        txtSqlPreview = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, Font = new Font("Consolas", 10), WordWrap = false };
        var previewTools = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 45, Padding = new Padding(8) };
        btnCopyPreview = new Button { Text = "Copy SQL Preview", AutoSize = true };
        previewTools.Controls.Add(btnCopyPreview);
        bulkSplit.Panel2.Controls.Add(txtSqlPreview); bulkSplit.Panel2.Controls.Add(previewTools);
        tabBulk.Controls.Add(bulkSplit);


        var tabAdvanced = new TabPage("Advanced MDB Migration");
        var advancedTools = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 180, Padding = new Padding(10) };
        advancedTools.AutoScroll = true;
        txtAdvancedExpression = new TextBox { Width = 190, PlaceholderText = "Fill expression e.g. 0 / Now()" };
        txtSourceColumn = new TextBox { Width = 160, PlaceholderText = "Source column" };
        txtConstraintName = new TextBox { Width = 180, PlaceholderText = "Constraint name to drop" };
        chkDropOldAfterRename = new CheckBox { Text = "Drop old table after clone rename", AutoSize = true };
        btnAlterAdvanced = new Button { Text = "Alter Type + Nullability", AutoSize = true };
        btnFillNulls = new Button { Text = "Fill NULL Selected Column", AutoSize = true };
        btnCopyColumn = new Button { Text = "Copy Source -> Selected", AutoSize = true };
        btnDropConstraint = new Button { Text = "Drop Constraint", AutoSize = true };
        btnCloneSchema = new Button { Text = "Clone Table + Keys/Indexes", AutoSize = true };
        btnRenameTableExecute = new Button { Text = "Rename Table by Safe Clone", AutoSize = true };
        advancedTools.Controls.AddRange(new Control[] { txtAdvancedExpression, txtSourceColumn, txtConstraintName, chkDropOldAfterRename, btnAlterAdvanced, btnFillNulls, btnCopyColumn, btnDropConstraint, btnCloneSchema, btnRenameTableExecute });
        var advancedInfo = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = "Advanced MDB tools\r\n\r\n- Alter Type + Nullability executes ALTER COLUMN.\r\n- Fill NULL updates only NULL values.\r\n- Copy Source -> Selected copies data between columns.\r\n- Drop Constraint supports PK/FK constraint names where ACE accepts ALTER TABLE DROP CONSTRAINT.\r\n- Clone Table + Keys/Indexes uses SELECT INTO then recreates readable PK/index/FK best-effort.\r\n- Rename by Safe Clone creates the new table first; optional Drop old is destructive." };
        tabAdvanced.Controls.Add(advancedInfo);        tabAdvanced.Controls.Add(advancedTools);

        tabs.TabPages.Add(tabColumns); tabs.TabPages.Add(tabKeys); tabs.TabPages.Add(tabTables); tabs.TabPages.Add(tabBulk); tabs.TabPages.Add(tabAdvanced);
        lblStatus = new Label { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(8,6,0,0), Text = "Ready" };
        Controls.Add(tabs); Controls.Add(top); Controls.Add(lblStatus);

        cboTable.SelectedIndexChanged += cboTable_SelectedIndexChanged;
        btnRefresh.Click += btnRefresh_Click;
        btnBackupMdb.Click += btnBackupMdb_Click;
        btnAuditSchema.Click += btnAuditSchema_Click;
        btnExportTemplate.Click += btnExportTemplate_Click;
        btnLoadTemplatePlan.Click += btnLoadTemplatePlan_Click;
        btnAdd.Click += btnAdd_Click;
        btnAutoNumber.Click += btnAutoNumber_Click;
        btnAlter.Click += btnAlter_Click;
        btnRenameColumn.Click += btnRenameColumn_Click;
        btnDrop.Click += btnDrop_Click;
        btnCreateIndex.Click += btnCreateIndex_Click;
        btnDropIndex.Click += btnDropIndex_Click;
        btnAddPk.Click += btnAddPk_Click;
        btnAddFk.Click += btnAddFk_Click;
        btnCreateTable.Click += btnCreateTable_Click;
        btnCloneTable.Click += btnCloneTable_Click;
        btnRenameTablePreview.Click += btnRenameTablePreview_Click;
        btnEmptyTable.Click += btnEmptyTable_Click;
        btnDropTable.Click += btnDropTable_Click;
        btnBulkAdd.Click += btnBulkAdd_Click;
        btnBulkPreview.Click += btnBulkPreview_Click;
        btnCopyPreview.Click += btnCopyPreview_Click;
        btnAlterAdvanced.Click += btnAlterAdvanced_Click;
        btnFillNulls.Click += btnFillNulls_Click;
        btnCopyColumn.Click += btnCopyColumn_Click;
        btnDropConstraint.Click += btnDropConstraint_Click;
        btnCloneSchema.Click += btnCloneSchema_Click;
        btnRenameTableExecute.Click += btnRenameTableExecute_Click;
    }
}
