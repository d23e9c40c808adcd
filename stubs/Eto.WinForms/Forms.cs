// Stand-in for Eto's Windows Forms platform: the handlers of the form, its layout, its controls
// and the file dialog, each on the matching System.Windows.Forms class.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class FormHandler : ControlHandler<swf.Form, Form, Window.ICallback>, Form.IHandler
    {
        private Control content;

        public FormHandler() : base(new swf.Form { StartPosition = swf.FormStartPosition.Manual })
        {
        }

        public string Title
        {
            get { return Control.Text; }
            set { Control.Text = value; }
        }

        public Size ClientSize
        {
            get { return new Size(Control.ClientSize.Width, Control.ClientSize.Height); }
            set { Control.ClientSize = new sd.Size(value.Width, value.Height); }
        }

        public bool Maximizable
        {
            get { return Control.MaximizeBox; }
            set { Control.MaximizeBox = value; }
        }

        public bool Minimizable
        {
            get { return Control.MinimizeBox; }
            set { Control.MinimizeBox = value; }
        }

        public bool Resizable
        {
            get { return Control.FormBorderStyle == swf.FormBorderStyle.Sizable; }
            set { Control.FormBorderStyle = value ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedSingle; }
        }

        public bool ShowInTaskbar
        {
            get { return Control.ShowInTaskbar; }
            set { Control.ShowInTaskbar = value; }
        }

        public bool ShowActivated { get; set; }

        public bool CanFocus { get; set; }

        public Icon Icon
        {
            // In this stub the getter throws, though the setter reaches the native form; Eto
            // returns the icon that was set.
            get { throw new NotSupportedException(); }
            set { Control.Icon = (sd.Icon)value.ControlObject; }
        }

        /// <summary>
        /// The content's control fills the client area.
        /// </summary>
        public Control Content
        {
            get { return content; }
            set
            {
                content = value;
                swf.Control native = Native(value);
                native.Dock = swf.DockStyle.Fill;
                Control.Controls.Clear();
                Control.Controls.Add(native);
            }
        }

        public bool RecurseToChildren
        {
            get { return true; }
        }

        public void Show()
        {
            Control.Show();
        }

        public void Close()
        {
            Control.Close();
        }

        /// <summary>
        /// These window members throw in this stub, whereas Eto's form handler implements them, so
        /// only the members above work on a form.
        /// </summary>
        public void BringToFront() { throw new NotSupportedException(); }
        public void SendToBack() { throw new NotSupportedException(); }
        public void SetOwner(Window owner) { throw new NotSupportedException(); }
        public ToolBar ToolBar { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Rectangle Bounds { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public double Opacity { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Screen Screen { get { throw new NotSupportedException(); } }
        public MenuBar Menu { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool Closeable { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool Topmost { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public WindowState WindowState { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Rectangle RestoreBounds { get { throw new NotSupportedException(); } }
        public WindowStyle WindowStyle { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public float LogicalPixelSize { get { throw new NotSupportedException(); } }
        public bool MovableByWindowBackground { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool AutoSize { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Padding Padding { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Size MinimumSize { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    public class PixelLayoutHandler : ControlHandler<swf.Panel, PixelLayout, Control.ICallback>, PixelLayout.IHandler
    {
        public PixelLayoutHandler() : base(new swf.Panel())
        {
        }

        public void Add(Control control, int x, int y)
        {
            swf.Control native = Native(control);
            native.Location = new sd.Point(x, y);
            Control.Controls.Add(native);
        }

        public bool RecurseToChildren
        {
            get { return true; }
        }

        /// <summary>
        /// Move, Remove, Update and ClientSize throw in this stub, so a control can only be added
        /// at a fixed position; Eto's layout can also move and remove it.
        /// </summary>
        public void Move(Control control, int x, int y) { throw new NotSupportedException(); }
        public void Remove(Control control) { throw new NotSupportedException(); }
        public void Update() { throw new NotSupportedException(); }
        public Size ClientSize { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// Text, TextColor and Font, shared by the controls that show a text.
    /// </summary>
    public class TextControlHandler<TControl, TWidget, TCallback> : ControlHandler<TControl, TWidget, TCallback>
        where TControl : swf.Control
        where TWidget : Control
    {
        private Font font;

        public TextControlHandler(TControl control) : base(control)
        {
        }

        public string Text
        {
            get { return Control.Text; }
            set { Control.Text = value; }
        }

        public Color TextColor
        {
            get { return Color.FromArgb(Control.ForeColor.ToArgb()); }
            set { Control.ForeColor = sd.Color.FromArgb(value.ToArgb()); }
        }

        public Font Font
        {
            get { return font; }
            set
            {
                font = value;
                Control.Font = (sd.Font)value.ControlObject;
            }
        }

        public bool UseMnemonic { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool AlwaysShowMnemonic { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// Raises Eto's Click from the native click.
    /// </summary>
    public class ButtonHandler : TextControlHandler<swf.Button, Button, Button.ICallback>, Button.IHandler
    {
        public ButtonHandler() : base(new swf.Button())
        {
            Control.Click += (s, e) => Callback.OnClick(Widget, EventArgs.Empty);
        }

        public Size MinimumSize
        {
            get { return new Size(Control.MinimumSize.Width, Control.MinimumSize.Height); }
            set { Control.MinimumSize = new sd.Size(value.Width, value.Height); }
        }

        /// <summary>
        /// Button images throw in this stub; Eto's button can show one.
        /// </summary>
        public Image Image { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public ButtonImagePosition ImagePosition { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool ImageNextToText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    public class TextBoxHandler : TextControlHandler<swf.TextBox, TextBox, TextBox.ICallback>, TextBox.IHandler
    {
        public TextBoxHandler() : base(new swf.TextBox())
        {
        }

        /// <summary>
        /// Every TextBox-specific member throws in this stub, including ReadOnly, MaxLength and
        /// PlaceholderText, which Eto's handler supports; only Text, TextColor and Font work.
        /// </summary>
        public void SelectAll() { throw new NotSupportedException(); }
        public int GetCharacterIndex(PointF point) { throw new NotSupportedException(); }
        public bool ReadOnly { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int MaxLength { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string PlaceholderText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int CaretIndex { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Range<int> Selection { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool ShowBorder { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public TextAlignment TextAlignment { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public AutoSelectMode AutoSelectMode { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool AlwaysShowSelection { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// Lists the text of each item of its DataStore and follows the store's changes; Text is the
    /// selected item's text.
    /// </summary>
    public class ComboBoxHandler : TextControlHandler<swf.ComboBox, ComboBox, ComboBox.ICallback>, ComboBox.IHandler
    {
        private IEnumerable<object> dataStore;

        public ComboBoxHandler() : base(new swf.ComboBox())
        {
        }

        public bool ReadOnly
        {
            get { return Control.DropDownStyle == swf.ComboBoxStyle.DropDownList; }
            set { Control.DropDownStyle = value ? swf.ComboBoxStyle.DropDownList : swf.ComboBoxStyle.DropDown; }
        }

        public IEnumerable<object> DataStore
        {
            get { return dataStore; }
            set
            {
                dataStore = value;
                INotifyCollectionChanged changes = value as INotifyCollectionChanged;
                if (changes != null)
                {
                    changes.CollectionChanged += (s, e) => LoadItems();
                }
                LoadItems();
            }
        }

        private void LoadItems()
        {
            Control.Items.Clear();
            foreach (object item in dataStore)
            {
                Control.Items.Add(ItemTextBinding.GetValue(item));
            }
        }

        public int SelectedIndex
        {
            get { return Control.SelectedIndex; }
            set { Control.SelectedIndex = value; }
        }

        public IIndirectBinding<string> ItemTextBinding { get; set; }

        public IIndirectBinding<string> ItemKeyBinding { get; set; }

        /// <summary>
        /// AutoComplete and ShowBorder throw here, though Eto's combo box supports them.
        /// </summary>
        public bool AutoComplete { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool ShowBorder { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    public class ProgressBarHandler : ControlHandler<swf.ProgressBar, ProgressBar, Control.ICallback>, ProgressBar.IHandler
    {
        public ProgressBarHandler() : base(new swf.ProgressBar())
        {
        }

        public int MinValue
        {
            get { return Control.Minimum; }
            set { Control.Minimum = value; }
        }

        public int MaxValue
        {
            get { return Control.Maximum; }
            set { Control.Maximum = value; }
        }

        public int Value
        {
            get { return Control.Value; }
            set { Control.Value = value; }
        }

        /// <summary>
        /// Indeterminate throws in this stub, whereas Eto's progress bar supports an indeterminate
        /// mode.
        /// </summary>
        public bool Indeterminate { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// Sized to its text until a Size is set.
    /// </summary>
    public class LabelHandler : TextControlHandler<swf.Label, Label, Label.ICallback>, Label.IHandler
    {
        private static readonly sd.ContentAlignment[] alignments = { sd.ContentAlignment.TopLeft, sd.ContentAlignment.TopCenter, sd.ContentAlignment.TopRight };

        public LabelHandler() : base(new swf.Label { AutoSize = true })
        {
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)Array.IndexOf(alignments, Control.TextAlign); }
            // Only the top row of native alignments is used, indexed by the TextAlignment value,
            // and VerticalAlignment below throws; Eto's label sets both alignments.
            set { Control.TextAlign = alignments[(int)value]; }
        }

        public VerticalAlignment VerticalAlignment { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public WrapMode Wrap { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public TextTrimming Trimming { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    public class ImageViewHandler : ControlHandler<swf.PictureBox, ImageView, Control.ICallback>, ImageView.IHandler
    {
        private Image image;

        public ImageViewHandler() : base(new swf.PictureBox())
        {
        }

        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                Control.Image = (sd.Image)value.ControlObject;
                Control.Size = Control.Image.Size;
            }
        }
    }

    /// <summary>
    /// Each FileFilter becomes a "Name|*.ext" pair of the native filter.
    /// </summary>
    public class OpenFileDialogHandler : WidgetHandler<swf.OpenFileDialog, OpenFileDialog>, OpenFileDialog.IHandler
    {
        private readonly List<FileFilter> filters = new List<FileFilter>();

        public OpenFileDialogHandler()
        {
            Control = new swf.OpenFileDialog();
        }

        public void InsertFilter(int index, FileFilter filter)
        {
            filters.Insert(index, filter);
            Control.Filter = string.Join("|", filters.Select(f => f.Name + "|" + string.Join(";", f.Extensions.Select(e => "*" + e))));
        }

        public DialogResult ShowDialog(Window parent)
        {
            swf.Form owner = parent == null ? null : (swf.Form)parent.ControlObject;
            return Control.ShowDialog(owner) == swf.DialogResult.OK ? DialogResult.Ok : DialogResult.Cancel;
        }

        public string FileName
        {
            get { return Control.FileName; }
            set { Control.FileName = value; }
        }

        /// <summary>
        /// Removing or clearing filters, multiple selection, the title and the start directory
        /// throw in this stub; Eto's dialog supports them.
        /// </summary>
        public void RemoveFilter(int index) { throw new NotSupportedException(); }
        public void ClearFilters() { throw new NotSupportedException(); }
        public bool MultiSelect { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IEnumerable<string> Filenames { get { throw new NotSupportedException(); } }
        public int CurrentFilterIndex { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool CheckFileExists { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string Title { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Uri Directory { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }
}
