using Calriro.Controls;
using Calriro.Core.Editing;
using Calriro.Forms;

namespace Calriro.Tests.App;

/// <summary>The program's main window, started as Program.Main starts it, with its parts at hand.</summary>
internal sealed class Main
{
    public static readonly string SessionPath = Path.Combine(Path.GetTempPath(), "ledv8.temp");

    public Main(string? file = null, bool keepSession = false)
    {
        if (!keepSession) System.IO.File.Delete(SessionPath);
        Form = new MainForm(file);
        Form.Show();
        Ui.Until(() => Editors.Count > 0, what: "the first group");
        Ui.CloseToasts();
    }

    public MainForm Form { get; }

    public List<GroupEditor> Editors => Ui.Field<FlowLayoutPanel>(Form, "flowGroups").Controls.OfType<GroupEditor>().ToList();

    public GroupEditor Active => Ui.Field<GroupEditor>(Form, "_activeEditor");

    public static CellGrid Cells(GroupEditor editor) => Ui.Field<CellGrid>(editor, "gridCells");

    public static CellGrid Timing(GroupEditor editor) => Ui.Field<CellGrid>(editor, "gridTiming");

    public static GroupSheet Sheet(GroupEditor editor) => Ui.Field<GroupSheet>(editor, "_sheet");

    /// <summary>Selects cells in the active group's grid as a drag would, then types the digits.</summary>
    public void Type(Rectangle cells, params Keys[] digits)
    {
        var grid = Cells(Active);
        grid.Focus();
        grid.Select(cells);
        foreach (var key in digits) Ui.Key(grid, key);
    }

    public void Close()
    {
        Form.Close();
        Form.Dispose();
    }
}
