// Stand-in for the Sunny.UI control library, which the package registry does not serve:
// thin Windows Forms subclasses with only the members this tool calls.
using System.Linq;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UIStyle { Orange }

    public class BaseConfig<T> where T : new()
    {
        public static T Current { get; } = new T();
    }

    public class UIForm : Form
    {
        public bool ShowAskDialog(string title, string message, UIStyle style, bool showMask) =>
            MessageBox.Show(this, message, title, MessageBoxButtons.YesNo) == DialogResult.Yes;

        public void ShowWarningDialog(string message) =>
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    public class UIButton : Button { }
    public class UISymbolButton : Button { }
    public class UICheckBox : CheckBox { }
    public class UILabel : Label { }
    public class UITextBox : TextBox { }
    public class UIComboBox : ComboBox { }
    public class UITabControl : TabControl { }
    public class UISplitContainer : SplitContainer { }
    public class UIProcessBar : ProgressBar { }
    public class UIContextMenuStrip : ContextMenuStrip { }

    public class UIProgressIndicator : ProgressBar
    {
        public UIProgressIndicator() => Style = ProgressBarStyle.Marquee;
    }

    /// <summary>A tree of check boxes whose Text is the checked nodes' texts.</summary>
    public class UIComboTreeView : TreeView
    {
        public UIComboTreeView() => CheckBoxes = true;

        public override string Text
        {
            get => string.Join("; ", Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => n.Text));
            set { }
        }
    }

    public static class ControlExtensions
    {
        public static void ShowContextMenuStrip(this Control control, ContextMenuStrip menu, int x, int y) =>
            menu.Show(control, x, y);
    }
}
