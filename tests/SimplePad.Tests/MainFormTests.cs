/*
 * Drives MainForm as Program creates it, through its own controls, menu items and events.
 */
namespace SimplePad.Tests
{
    public class MainFormTests
    {
        private static ToolStripStatusLabel Label(Form form, int index) =>
            (ToolStripStatusLabel)form.Controls.OfType<StatusStrip>().Single().Items[index];

        [Fact]
        public void StartsUntitledAndEmpty()
        {
            using var form = new MainForm();
            Assert.Equal("Untitled - SimplePad", form.Text);
            Assert.Equal("Len 0", Label(form, 1).Text);
        }
    }
}
