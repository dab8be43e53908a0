/*
 * Runs a single-window plain-text editor whose whole state is the editor's text, the current path
 * and a dirty flag. Menu items, shortcuts, drag and drop and the closing event all lead into
 * NewFile, OpenFile, LoadFromPath and SaveFile, which each end by resetting the dirty flag and
 * refreshing the title and status bar. Before New, Open, a drop or closing replace the text,
 * ConfirmDiscardIfDirty offers to save and tells the caller whether it may go on. Saved files
 * start with two header lines holding the background and text colours, which loading strips off
 * and applies.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SimplePad
{
    /// <summary>
    /// Builds every control in code, so all wiring of menus, events and layout lives in the
    /// constructor.
    /// </summary>
    public class MainForm : Form
    {
        // Core UI
        private readonly TextBox _editor;
        private readonly StatusStrip _status;
        /// <summary>
        /// Shows the one-based line and column of the caret.
        /// </summary>
        private readonly ToolStripStatusLabel _posLabel;
        private readonly ToolStripStatusLabel _lenLabel;

        // State
        private string? _currentPath; // null = Untitled
        /// <summary>
        /// Set by every TextChanged, including ones caused by code, so each path that fills or
        /// clears the editor resets it afterwards.
        /// </summary>
        private bool _isDirty = false;

        public MainForm()
        {
            // Window
            Text = "SimplePad";
            Width = 900;
            Height = 600;

            // App icon
            try { Icon = new Icon("appicon.ico"); } catch { /* optional: skip if missing */ }

            // Editor
            _editor = new TextBox
            {
                Multiline    = true,
                AcceptsTab   = true,
                WordWrap     = true,
                ScrollBars   = ScrollBars.Vertical,
                Dock         = DockStyle.Fill,
                BorderStyle  = BorderStyle.None
            };
            _editor.Font = new Font("Consolas", 10f);

            // Menus
            var menu = new MenuStrip();

            var fileMenu      = new ToolStripMenuItem("&File");
            var editMenu      = new ToolStripMenuItem("&Edit");
            var formatMenu    = new ToolStripMenuItem("F&ormat");
            var helpMenu      = new ToolStripMenuItem("&Help");

            // File
            fileMenu.DropDownItems.Add(MakeItem("&New",      Keys.Control | Keys.N,          (_, __) => NewFile()));
            fileMenu.DropDownItems.Add(MakeItem("&Open...",  Keys.Control | Keys.O,          (_, __) => OpenFile()));
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            // Save reuses the current path and asks for one only when the file is untitled; Save
            // As always asks.
            fileMenu.DropDownItems.Add(MakeItem("&Save",     Keys.Control | Keys.S,          (_, __) => SaveFile(false)));
            fileMenu.DropDownItems.Add(MakeItem("Save &As...", Keys.Control | Keys.Shift | Keys.S, (_, __) => SaveFile(true)));
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            // Close raises FormClosing, so the unsaved-changes prompt also runs for this item.
            fileMenu.DropDownItems.Add(MakeItem("E&xit",     Keys.Alt | Keys.F4,             (_, __) => Close()));

            // Edit
            editMenu.DropDownItems.Add(MakeItem("&Undo",     Keys.Control | Keys.Z, (_, __) => { if (_editor.CanUndo) _editor.Undo(); }));
            editMenu.DropDownItems.Add(new ToolStripSeparator());
            editMenu.DropDownItems.Add(MakeItem("Cu&t",      Keys.Control | Keys.X, (_, __) => _editor.Cut()));
            editMenu.DropDownItems.Add(MakeItem("&Copy",     Keys.Control | Keys.C, (_, __) => _editor.Copy()));
            editMenu.DropDownItems.Add(MakeItem("&Paste",    Keys.Control | Keys.V, (_, __) => _editor.Paste()));
            editMenu.DropDownItems.Add(new ToolStripSeparator());
            editMenu.DropDownItems.Add(MakeItem("Select &All", Keys.Control | Keys.A, (_, __) => _editor.SelectAll()));

            // Format
            var wordWrapItem = new ToolStripMenuItem("&Word Wrap") { Checked = true, CheckOnClick = true };
            // Horizontal scrolling only matters with wrapping off, so the scroll bars switch to
            // Both then.
            wordWrapItem.CheckedChanged += (_, __) =>
            {
                _editor.WordWrap   = wordWrapItem.Checked;
                _editor.ScrollBars = wordWrapItem.Checked ? ScrollBars.Vertical : ScrollBars.Both;
            };
            formatMenu.DropDownItems.Add(wordWrapItem);

// Background & Font Color submenu
var colorsMenu = new ToolStripMenuItem("&Colors");
var backColorItem = new ToolStripMenuItem("Background Color...");
var fontColorItem = new ToolStripMenuItem("Font Color...");

backColorItem.Click += (_, __) =>
{
    // The dialog starts on the current colour, so OK with no change keeps it, and Cancel leaves
    // the editor untouched.
    using var cd = new ColorDialog { Color = _editor.BackColor };
    if (cd.ShowDialog() == DialogResult.OK)
        _editor.BackColor = cd.Color;
};

fontColorItem.Click += (_, __) =>
{
    using var cd = new ColorDialog { Color = _editor.ForeColor };
    if (cd.ShowDialog() == DialogResult.OK)
        _editor.ForeColor = cd.Color;
};

colorsMenu.DropDownItems.Add(backColorItem);
colorsMenu.DropDownItems.Add(fontColorItem);
formatMenu.DropDownItems.Add(new ToolStripSeparator());
formatMenu.DropDownItems.Add(colorsMenu);

            // Help → About
            helpMenu.DropDownItems.Add(MakeItem("&About", Keys.None, (_, __) =>
                MessageBox.Show(
                    "SimplePad\nA tiny clean editor.\n\nUTF-8 text files.\n© 2025\nexample-vendor.example\ninfo@example-vendor.example",
                    "About SimplePad",
                    MessageBoxButtons.OK, MessageBoxIcon.Information)
            ));

            menu.Items.Add(fileMenu);
            menu.Items.Add(editMenu);
            menu.Items.Add(formatMenu);
            menu.Items.Add(helpMenu);
            MainMenuStrip = menu;

            // Status bar
            _status = new StatusStrip();
            _posLabel = new ToolStripStatusLabel { Text = "Ln 1, Col 1" };
            // Spring makes this label take the remaining width, pushing the length to the right
            // edge.
            _lenLabel = new ToolStripStatusLabel  { Text = "Len 0", Spring = true, TextAlign = ContentAlignment.MiddleRight };
            _status.Items.Add(_posLabel);
            _status.Items.Add(_lenLabel);

            // Cozy default colors for the text area
            _editor.BackColor = Color.FromArgb(0xFA, 0xF5, 0xE6);
            _editor.ForeColor = Color.Black;

            // Compose
            Controls.Add(_editor);
            Controls.Add(_status);
            // Docking is laid out from the last-added control back, so the menu and status strip
            // claim their edges before the Fill editor takes the rest.
            Controls.Add(menu); // ensure MenuStrip is added last

            // Events
            _editor.TextChanged += (_, __) => { _isDirty = true; UpdateStatus(); UpdateTitle(); };
            // Moving the caret does not fire TextChanged, so key and mouse releases refresh the
            // position too.
            _editor.KeyUp       += (_, __) => UpdateStatus();
            _editor.MouseUp     += (_, __) => UpdateStatus();

// Drag & drop open
AllowDrop = true;
DragEnter += (_, e) =>
{
    // Only file-list data gets the Copy effect; anything else keeps None, so the window refuses
    // the drop.
    if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true)
        e.Effect = DragDropEffects.Copy;
};
DragDrop += (_, e) =>
{
    // Only the first of several dropped files is opened, and only once unsaved changes are dealt
    // with.
    if (e.Data?.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0 && ConfirmDiscardIfDirty())
        LoadFromPath(files[0]);
};

            // Exit check
            FormClosing += (_, e) =>
            {
                // The window stays open when the user picks Cancel or a requested save does not
                // complete.
                if (!ConfirmDiscardIfDirty())
                    e.Cancel = true;
            };

            // Replaces the fixed caption with the file-based title, giving Untitled - SimplePad at
            // start.
            UpdateStatus();
            UpdateTitle();
        }

        // MARK: Helpers to add items with accelerators
        private ToolStripMenuItem MakeItem(string text, Keys shortcut, EventHandler onClick)
        {
            var item = new ToolStripMenuItem(text);
            // The About item passes Keys.None, so it gets no shortcut.
            if (shortcut != Keys.None) item.ShortcutKeys = shortcut;
            item.Click += onClick;
            return item;
        }

        // MARK: File ops
        private void NewFile()
        {
            if (!ConfirmDiscardIfDirty()) return;
            _editor.Clear();
            _currentPath = null;
            // Clear fired TextChanged and marked the text dirty, so the flag is reset only after
            // clearing.
            _isDirty = false;
            UpdateTitle();
            UpdateStatus();
        }

        private void OpenFile()
        {
            // The prompt comes before the dialog, so cancelling it never shows the file picker.
            if (!ConfirmDiscardIfDirty()) return;

            using var ofd = new OpenFileDialog
            {
                Filter = "Text Documents (*.txt)|*.txt|All Files (*.*)|*.*",
                CheckFileExists = true
            };

            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                LoadFromPath(ofd.FileName);
            }
        }

/// <summary>
/// Reads the file as UTF-8, takes up to two colour header lines off the top and shows the rest; an
/// exception while reading or parsing leaves the editor and path as they were and shows an error.
/// </summary>
private void LoadFromPath(string path)
{
    try
    {
        // Split by hand, as ReadAllLines would drop a final empty line and so the trailing line break.
        var lines = File.ReadAllText(path, new UTF8Encoding(false)).Replace("\r\n", "\n").Split('\n', '\r');

        Color? bg = null, fg = null;
        // Index of the first content line; for lines #BG: 250,245,230, #FG: 0,0,0 and hello it
        // ends at 2 and only hello is shown.
        int i = 0;

        // Try to parse metadata from the first two lines
        if (lines.Length > 0 && lines[0].StartsWith("#BG: "))
        {
            // Substring(5) drops the five-character prefix, so #BG: 250,245,230 yields the parts
            // 250, 245 and 230.
            var parts = lines[0].Substring(5).Split(',');
            if (parts.Length == 3 &&
                int.TryParse(parts[0], out int r) &&
                int.TryParse(parts[1], out int g) &&
                int.TryParse(parts[2], out int b))
            {
                // Components outside 0 to 255 make FromArgb throw, which the catch below reports
                // as an open error.
                bg = Color.FromArgb(r, g, b);
            }
            // The header line is consumed even when its numbers fail to parse, so it never shows
            // up as text.
            i = 1;
        }

        // Checked at index i, so an FG line is found second after a BG line, or first when there
        // is none.
        if (lines.Length > i && lines[i].StartsWith("#FG: "))
        {
            var parts = lines[i].Substring(5).Split(',');
            if (parts.Length == 3 &&
                int.TryParse(parts[0], out int r) &&
                int.TryParse(parts[1], out int g) &&
                int.TryParse(parts[2], out int b))
            {
                fg = Color.FromArgb(r, g, b);
            }
            i++;
        }

        // Now load the rest of the content
        _editor.Text = string.Join("\r\n", lines, i, lines.Length - i);

        // Colours apply only when a header gave them; a file without headers keeps the current
        // colours.
        if (bg.HasValue) _editor.BackColor = bg.Value;
        if (fg.HasValue) _editor.ForeColor = fg.Value;

        _currentPath = path;
        // Assigning Text above fired TextChanged and set the flag, so it is cleared here
        // afterwards.
        _isDirty = false;
        UpdateTitle();
        UpdateStatus();
    }
    catch (Exception ex)
    {
        MessageBox.Show("Failed to open file:\n" + ex.Message, "Open Error",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}

        /// <summary>
        /// Asks for a path when forced or when none is set, then writes the two colour headers and
        /// the text as UTF-8 without a byte order mark; on cancel or error the dirty flag stays
        /// set, which ConfirmDiscardIfDirty relies on.
        /// </summary>
        private void SaveFile(bool forceChoosePath)
        {
            if (forceChoosePath || string.IsNullOrWhiteSpace(_currentPath))
            {
                using var sfd = new SaveFileDialog
                {
                    Filter = "Text Documents (*.txt)|*.txt|All Files (*.*)|*.*",
                    FileName = Path.GetFileName(_currentPath ?? "Untitled.txt")
                };

                // Returning here leaves the path and the dirty flag as they were.
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                _currentPath = sfd.FileName;
            }

            try
{
    var bg = _editor.BackColor;
    var fg = _editor.ForeColor;
    var sb = new StringBuilder();

    // Add color metadata
    sb.AppendLine($"#BG: {bg.R},{bg.G},{bg.B}");
    sb.AppendLine($"#FG: {fg.R},{fg.G},{fg.B}");
    // Append, not AppendLine, so the text follows the headers exactly as shown, with no extra
    // trailing line break.
    sb.Append(_editor.Text);

    // The null-forgiving operator rests on the block above having set a path whenever none
    // existed.
    File.WriteAllText(_currentPath!, sb.ToString(), new UTF8Encoding(false));
    _isDirty = false;
    UpdateTitle();
    UpdateStatus();
}
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save file:\n" + ex.Message, "Save Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns true when the caller may drop the current text: nothing is unsaved, the user
        /// chose No, or chose Yes and the save cleared the flag.
        /// </summary>
        private bool ConfirmDiscardIfDirty()
        {
            if (!_isDirty) return true;

            var name = string.IsNullOrEmpty(_currentPath) ? "Untitled" : Path.GetFileName(_currentPath);
            var result = MessageBox.Show("Save changes to " + name + "?",
                                         "SimplePad",
                                         MessageBoxButtons.YesNoCancel,
                                         MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                SaveFile(false);
                // A cancelled or failed save leaves _isDirty true, so this returns false and the
                // caller stops instead of discarding.
                return !_isDirty;
            }
            if (result == DialogResult.No) return true;
            // Cancel, or closing the message box, stops the caller.
            return false;
        }

        private void UpdateTitle()
        {
            var baseName = string.IsNullOrEmpty(_currentPath) ? "Untitled" : Path.GetFileName(_currentPath);
            // For a path ending in notes.txt with unsaved edits the title reads notes.txt* -
            // SimplePad.
            Text = baseName + (_isDirty ? "*" : "") + " - SimplePad";
        }

        private void UpdateStatus()
        {
            int caret = _editor.SelectionStart;
            int line = _editor.GetLineFromCharIndex(caret);
            int first = _editor.GetFirstCharIndexFromLine(line);
            // Column is the caret's offset from its line's first character; in ab, CR, LF, cd with
            // the caret at index 5, line is 1, first is 4 and the label reads Ln 2, Col 2. A first
            // index of -1 falls back to the raw caret index.
            int col = first >= 0 ? caret - first : caret;

            _posLabel.Text = $"Ln {line + 1}, Col {col + 1}";
            // TextLength counts CR and LF separately, so each line break adds 2.
            _lenLabel.Text = $"Len {_editor.TextLength}";
        }
    }
}
