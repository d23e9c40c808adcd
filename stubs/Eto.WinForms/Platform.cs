// Stand-in for Eto's Windows Forms platform (Eto.WinForms.Platform): registers a thin handler on
// System.Windows.Forms and System.Drawing for each widget the program uses.
using System;
using Eto.Drawing;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class Platform : Eto.Platform
    {
        public Platform()
        {
            Add<Application.IHandler>(() => new ApplicationHandler());
            Add<Form.IHandler>(() => new FormHandler());
            Add<PixelLayout.IHandler>(() => new PixelLayoutHandler());
            Add<Button.IHandler>(() => new ButtonHandler());
            Add<TextBox.IHandler>(() => new TextBoxHandler());
            Add<ComboBox.IHandler>(() => new ComboBoxHandler());
            Add<ProgressBar.IHandler>(() => new ProgressBarHandler());
            Add<Label.IHandler>(() => new LabelHandler());
            Add<ImageView.IHandler>(() => new ImageViewHandler());
            Add<OpenFileDialog.IHandler>(() => new OpenFileDialogHandler());
            Add<Font.IHandler>(() => new FontHandler());
            Add<Bitmap.IHandler>(() => new BitmapHandler());
            Add<Icon.IHandler>(() => new IconHandler());
        }

        public override string ID
        {
            get { return "WinForms"; }
        }
    }

    /// <summary>
    /// Run raises Initialized, which shows the main form, and runs the Windows Forms loop until
    /// that form closes; AsyncInvoke posts to a control made on the UI thread, so the
    /// actions run there in order at the loop's next turn or the next RunIteration.
    /// </summary>
    public class ApplicationHandler : WidgetHandler<Application>, Application.IHandler
    {
        private readonly swf.Control invoker = new swf.Control();

        public ApplicationHandler()
        {
            invoker.CreateControl();
        }

        public void Run()
        {
            ((Application.ICallback)Callback).OnInitialized(Widget, EventArgs.Empty);
            swf.Application.Run((swf.Form)Widget.MainForm.ControlObject);
        }

        public void OnMainFormChanged()
        {
        }

        public void RunIteration()
        {
            swf.Application.DoEvents();
        }

        public void AsyncInvoke(Action action)
        {
            invoker.BeginInvoke(action);
        }

        public void Attach(object context) { throw new NotSupportedException(); }
        public void Quit() { throw new NotSupportedException(); }
        public void Open(string url) { throw new NotSupportedException(); }
        public void Invoke(Action action) { throw new NotSupportedException(); }
        public void Restart() { throw new NotSupportedException(); }
        public bool QuitIsSupported { get { throw new NotSupportedException(); } }
        public Keys CommonModifier { get { throw new NotSupportedException(); } }
        public Keys AlternateModifier { get { throw new NotSupportedException(); } }
        public string BadgeLabel { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool IsActive { get { throw new NotSupportedException(); } }
        public Theme Theme { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }
}
