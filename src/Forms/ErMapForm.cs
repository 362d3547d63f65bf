/*
 * Shows a given relationship map as read-only text, which can be copied or saved as a .txt file.
 */
namespace TordeRa.Forms;
public partial class ErMapForm : Form {
    public ErMapForm(string map) { InitializeComponent(); txtMap.Text = map; }
    private void btnSave_Click(object? s, EventArgs e){ using var d=new SaveFileDialog{Filter="Text (*.txt)|*.txt", FileName="er_relationship_map.txt"}; if(d.ShowDialog(this)==DialogResult.OK) File.WriteAllText(d.FileName, txtMap.Text); }
}
