/*
 * Drives MainForm as Program creates it, through its own controls, menu items and events; files go
 * to a temporary folder that each test removes, and a timer answers the message boxes.
 */
using System.Drawing;
using System.IO;
using System.Text;

namespace SimplePad.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every test gets its
    /// own empty temporary folder and the constructor and Dispose bracket that single test.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Combining a random file name with the temp path gives a new, unused folder name;
        /// FullName gives the absolute path that Write builds on.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// The recursive delete also removes every file that Write put into the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Raises the form's own DragDrop event, as a drop of files on the window does.
        /// </summary>
        private class DropForm : MainForm
        {
            /// <summary>
            /// OnDragDrop is protected, so this subclass is the way to call it; the DataObject
            /// carries the paths in the FileDrop format, with no key state, point (0,0) and Copy as
            /// both the allowed and the chosen effect.
            /// </summary>
            public void Drop(params string[] paths) =>
                OnDragDrop(new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        private string Write(string name, params string[] lines)
        {
            var path = Path.Combine(_dir, name);
            // The lines are joined with CRLF and no trailing newline, and UTF8Encoding(false)
            // writes no byte-order mark, so the file starts directly with the first line of text.
            File.WriteAllText(path, string.Join("\r\n", lines), new UTF8Encoding(false));
            return path;
        }

        private static DropForm Show()
        {
            var form = new DropForm();
            form.Show();
            return form;
        }

        /// <summary>
        /// Single throws unless the form has exactly one TextBox among its direct controls.
        /// </summary>
        private static TextBox Editor(Form form) => form.Controls.OfType<TextBox>().Single();

        /// <summary>
        /// The second item of the status strip holds the length label, read as text such as "Len
        /// 3".
        /// </summary>
        private static string LenLabel(Form form) => form.Controls.OfType<StatusStrip>().Single().Items[1].Text;

        /// <summary>
        /// Each step matches a menu item by its full text, including the &amp; mnemonic marker,
        /// then moves into that item's drop-down; for "&amp;File", "&amp;Save" it finds File in the
        /// menu bar and Save under it, then clicks the last item found.
        /// </summary>
        private static void Click(Form form, params string[] path)
        {
            var items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null!;
            foreach (var text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            item.PerformClick();
        }

        /// <summary>
        /// Runs the action while a timer clicks the named button of the message box that it shows,
        /// and returns that box's caption, or null when none was shown.
        /// </summary>
        private static string? Answer(string button, Action action)
        {
            string? caption = null;
            // Tick and Interval belong to the Windows Forms timer, whose ticks arrive through the
            // message loop; the modal message box runs that loop, so the ticks fire while action
            // is still blocked inside it.
            using var timer = new Timer { Interval = 50 };
            timer.Tick += (_, __) =>
            {
                // Every open form that is not a MainForm counts as the box, and DropForm derives
                // from MainForm, so the test window is skipped; until a box appears the tick
                // returns and polling goes on every 50 ms.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm));
                if (box == null) return;
                // Stopping before the click keeps later ticks from acting on another box.
                timer.Stop();
                caption = box.Text;
                // The button is found by its text, such as "OK", "No" or "Cancel", and Single
                // throws if the box has no such button.
                box.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            };
            timer.Start();
            action();
            // When action shows no box, caption stays null; the using statement disposes the timer
            // on return.
            return caption;
        }

        private static void AssertColours(TextBox editor, Color back, Color fore)
        {
            // ToArgb compares only the colour value, so a named colour such as Color.Black equals
            // the same value made with FromArgb.
            Assert.Equal(back.ToArgb(), editor.BackColor.ToArgb());
            Assert.Equal(fore.ToArgb(), editor.ForeColor.ToArgb());
        }

        /// <summary>
        /// Tests expect this background whenever no #BG header has been applied.
        /// </summary>
        private static readonly Color DefaultBack = Color.FromArgb(0xFA, 0xF5, 0xE6);

        [Fact]
        public void StartsUntitledAndEmpty()
        {
            using var form = new MainForm();
            Assert.Equal("Untitled - SimplePad", form.Text);
            Assert.Equal("Len 0", LenLabel(form));
        }

        [Fact]
        public void DroppingFilesOpensTheFirstWithItsColours()
        {
            using var form = Show();
            // Only the first dropped file is opened; its two header lines set the colours and are
            // removed from the text.
            form.Drop(Write("name.txt", "#BG: 10,20,30", "#FG: 200,100,50", "one", "two"), Write("other.txt", "other"));
            Assert.Equal("one\r\ntwo", Editor(form).Text);
            AssertColours(Editor(form), Color.FromArgb(10, 20, 30), Color.FromArgb(200, 100, 50));
            Assert.Equal("name.txt - SimplePad", form.Text);
        }

        [Fact]
        public void HeaderLinesAreTakenOffOnlyWhenPresent()
        {
            using var form = Show();
            var editor = Editor(form);
            form.Drop(Write("fg.txt", "#FG: 1,2,3", "text"));
            Assert.Equal("text", editor.Text);
            AssertColours(editor, DefaultBack, Color.FromArgb(1, 2, 3));

            // An unparsable #BG line is still removed from the text, and the colours set by the
            // previous file stay in place.
            form.Drop(Write("bad.txt", "#BG: a,b,c", "body"));
            Assert.Equal("body", editor.Text);
            AssertColours(editor, DefaultBack, Color.FromArgb(1, 2, 3));

            // A file with no header lines keeps every line, and the colours still carry over from
            // earlier opens.
            form.Drop(Write("plain.txt", "first", "second"));
            Assert.Equal("first\r\nsecond", editor.Text);
            AssertColours(editor, DefaultBack, Color.FromArgb(1, 2, 3));
        }

        [Fact]
        public void SaveWritesTheColourHeadersAndTheText()
        {
            var path = Write("name.txt", "#BG: 10,20,30", "#FG: 200,100,50", "old");
            using (var form = Show())
            {
                form.Drop(path);
                Editor(form).Text = "new\r\ntext";
                Click(form, "&File", "&Save");
                Assert.Equal("name.txt - SimplePad", form.Text);
            }
            // 0xEF would be the first byte of a UTF-8 byte-order mark, so this checks that Save
            // writes none.
            Assert.NotEqual(0xEF, File.ReadAllBytes(path)[0]);
            Assert.Equal(new[] { "#BG: 10,20,30", "#FG: 200,100,50", "new", "text" }, File.ReadAllLines(path));

            // Opening the saved file in a new form checks the round trip of both headers and text.
            using var again = Show();
            again.Drop(path);
            Assert.Equal("new\r\ntext", Editor(again).Text);
            AssertColours(Editor(again), Color.FromArgb(10, 20, 30), Color.FromArgb(200, 100, 50));
        }

        [Fact]
        public void TypingMarksTheTextDirty()
        {
            using var form = Show();
            // AppendText changes the text, so the title gains an asterisk and the label counts the
            // three characters.
            Editor(form).AppendText("abc");
            Assert.Equal("Untitled* - SimplePad", form.Text);
            Assert.Equal("Len 3", LenLabel(form));
        }

        [Fact]
        public void NewOnCleanTextEmptiesTheEditor()
        {
            using var form = Show();
            form.Drop(Write("name.txt", "text"));
            Click(form, "&File", "&New");
            Assert.Equal("", Editor(form).Text);
            Assert.Equal("Untitled - SimplePad", form.Text);
        }

        [Fact]
        public void WordWrapSwitchesTheScrollBars()
        {
            using var form = Show();
            var editor = Editor(form);
            // Word wrap starts on, so the first click turns it off and both scroll bars appear.
            Click(form, "F&ormat", "&Word Wrap");
            Assert.False(editor.WordWrap);
            Assert.Equal(ScrollBars.Both, editor.ScrollBars);
            Click(form, "F&ormat", "&Word Wrap");
            Assert.True(editor.WordWrap);
            Assert.Equal(ScrollBars.Vertical, editor.ScrollBars);
        }

        [Fact]
        public void EditMenuActsOnTheEditor()
        {
            using var form = Show();
            var editor = Editor(form);
            editor.Text = "hello";
            Click(form, "&Edit", "Select &All");
            Assert.Equal(0, editor.SelectionStart);
            Assert.Equal(5, editor.SelectionLength);

            editor.Select(5, 0);
            editor.SelectedText = "!";
            Assert.Equal("hello!", editor.Text);
            Click(form, "&Edit", "&Undo");
            Assert.Equal("hello", editor.Text);

            // Traced: cutting "he" leaves "llo"; the first paste at the caret (0) gives "hello"
            // and leaves the caret at 2, so the second paste gives "hehello"; then "heh" is copied
            // and pasted at the end (7), giving "hehelloheh".
            editor.Select(0, 2);
            Click(form, "&Edit", "Cu&t");
            Assert.Equal("llo", editor.Text);
            Click(form, "&Edit", "&Paste");
            Click(form, "&Edit", "&Paste");
            Assert.Equal("hehello", editor.Text);
            editor.Select(0, 3);
            Click(form, "&Edit", "&Copy");
            editor.Select(7, 0);
            Click(form, "&Edit", "&Paste");
            Assert.Equal("hehelloheh", editor.Text);
        }

        [Fact]
        public void AboutAndColourDialogs()
        {
            using var form = Show();
            Assert.Equal("About SimplePad", Answer("OK", () => Click(form, "&Help", "&About")));
            // Each colour dialog starts on the editor's current colour, so OK with no change keeps it.
            Assert.Equal("Color", Answer("OK", () => Click(form, "F&ormat", "&Colors", "Background Color...")));
            Assert.Equal("Color", Answer("OK", () => Click(form, "F&ormat", "&Colors", "Font Color...")));
            AssertColours(Editor(form), DefaultBack, Color.Black);
        }

        [Fact]
        public void OpenErrorsLeaveTheEditorAsItWas()
        {
            using var form = Show();
            var editor = Editor(form);
            form.Drop(Write("name.txt", "#BG: 10,20,30", "kept"));
            // Out of the range 0 to 255, 300 makes the open fail with an "Open Error" box, and the
            // text, colours and title of the earlier file all stay.
            Assert.Equal("Open Error", Answer("OK", () => form.Drop(Write("range.txt", "#BG: 300,0,0", "lost"))));
            Assert.Equal("kept", editor.Text);
            AssertColours(editor, Color.FromArgb(10, 20, 30), Color.Black);
            Assert.Equal("name.txt - SimplePad", form.Text);
        }

        [Fact]
        public void UnsavedChangesPromptDiscardsOrKeeps()
        {
            using var form = Show();
            var editor = Editor(form);
            editor.Text = "draft";
            // With dirty text, New asks first; No discards the draft, while Cancel below keeps it
            // for New, a drop and Exit alike.
            Assert.Equal("SimplePad", Answer("No", () => Click(form, "&File", "&New")));
            Assert.Equal("", editor.Text);
            Assert.Equal("Untitled - SimplePad", form.Text);

            editor.Text = "draft";
            Assert.Equal("SimplePad", Answer("Cancel", () => Click(form, "&File", "&New")));
            Assert.Equal("draft", editor.Text);
            Assert.Equal("SimplePad", Answer("Cancel", () => form.Drop(Write("name.txt", "other"))));
            Assert.Equal("draft", editor.Text);
            Assert.Equal("SimplePad", Answer("Cancel", () => Click(form, "&File", "E&xit")));
            Assert.False(form.IsDisposed);
            Assert.True(form.Visible);

            // Answering No on exit discards the draft and closes the form, which disposes it.
            Answer("No", () => Click(form, "&File", "E&xit"));
            Assert.True(form.IsDisposed);
        }
    }
}
