/*
 * Shows a searchable list of named commands and runs the one the user picks. Typing filters a
 * fixed snapshot of the commands by name or hint and selects the first match. Double-clicking an
 * item or pressing Run closes the form and then invokes that item's action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TordeRa.Forms;

public partial class CommandPaletteForm : Form
{
    private readonly List<(string Name, string Hint, Action Run)> _commands;

    public CommandPaletteForm(IEnumerable<(string Name, string Hint, Action Run)> commands)
    {
        // Must run before RefreshList, which reads txtSearch and lstCommands.
        InitializeComponent();
        _commands = commands.ToList();
        RefreshList();
    }

    private void RefreshList()
    {
        var q = txtSearch.Text.Trim();
        lstCommands.Items.Clear();
        // A blank or whitespace-only query keeps every command; otherwise matching ignores case,
        // so "sav" matches a command named "Save File".
        foreach (var c in _commands.Where(x => q.Length == 0 || x.Name.Contains(q, System.StringComparison.OrdinalIgnoreCase) || x.Hint.Contains(q, System.StringComparison.OrdinalIgnoreCase)))
            lstCommands.Items.Add(new CommandItem(c.Name, c.Hint, c.Run));
        // Preselecting the top match lets Run, the form's accept button, run it without a click.
        if (lstCommands.Items.Count > 0) lstCommands.SelectedIndex = 0;
    }

    private void txtSearch_TextChanged(object s, System.EventArgs e) => RefreshList();
    private void lstCommands_DoubleClick(object s, System.EventArgs e) => ExecuteSelected();
    private void btnRun_Click(object s, System.EventArgs e) => ExecuteSelected();

    private void ExecuteSelected()
    {
        // Returns without closing when the list is empty or nothing is selected.
        if (lstCommands.SelectedItem is not CommandItem item) return;
        Close();
        item.Run.Invoke();
    }

    private sealed class CommandItem
    {
        public string Name { get; }
        public string Hint { get; }
        public Action Run { get; }
        public CommandItem(string n, string h, Action r) { Name = n; Hint = h; Run = r; }
        /// <summary>
        /// The list box shows this text for each item.
        /// </summary>
        public override string ToString() => Name + "    — " + Hint;
    }
}
public partial class CommandPaletteForm
{
    private System.ComponentModel.IContainer components = null;
    private TextBox txtSearch = null;
    private ListBox lstCommands = null;
    private Button btnRun = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.txtSearch = new System.Windows.Forms.TextBox();
        this.lstCommands = new System.Windows.Forms.ListBox();
        this.btnRun = new System.Windows.Forms.Button();
        // 
        // txtSearch
        // 
        this.txtSearch.Location = new System.Drawing.Point(12, 12);
        this.txtSearch.Size = new System.Drawing.Size(696, 27);
        this.txtSearch.PlaceholderText = "Type a command...";
        this.txtSearch.TextChanged += new System.EventHandler(this.txtSearch_TextChanged);
        this.txtSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        // 
        // lstCommands
        // 
        this.lstCommands.Location = new System.Drawing.Point(12, 50);
        this.lstCommands.Size = new System.Drawing.Size(696, 340);
        this.lstCommands.DoubleClick += new System.EventHandler(this.lstCommands_DoubleClick);
        this.lstCommands.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        // 
        // btnRun
        // 
        this.btnRun.Text = "Run";
        this.btnRun.Location = new System.Drawing.Point(613, 400);
        this.btnRun.Size = new System.Drawing.Size(95, 30);
        this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
        this.btnRun.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        // 
        // CommandPaletteForm
        // 
        this.ClientSize = new System.Drawing.Size(720, 445);
        this.Controls.AddRange(new System.Windows.Forms.Control[] { this.txtSearch, this.lstCommands, this.btnRun });
        this.AcceptButton = this.btnRun;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Name = "CommandPaletteForm";
        this.Text = "Command Palette";
        this.MinimumSize = new System.Drawing.Size(550, 350);
    }
}
