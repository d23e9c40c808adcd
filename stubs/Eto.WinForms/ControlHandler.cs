// Stand-in for Eto's Windows Forms platform: the part of every control handler that maps Eto's
// Control onto a System.Windows.Forms.Control.
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class ControlHandler<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Control.IHandler
        where TControl : swf.Control
        where TWidget : Control
    {
        public ControlHandler(TControl control)
        {
            Control = control;
        }

        public static swf.Control Native(Control control)
        {
            return (swf.Control)control.ControlObject;
        }

        public Size Size
        {
            get { return new Size(Control.Width, Control.Height); }
            set
            {
                Control.AutoSize = false;
                Control.Size = new sd.Size(value.Width, value.Height);
            }
        }

        public int Width
        {
            get { return Control.Width; }
            set { Control.Width = value; }
        }

        public Point Location
        {
            get { return new Point(Control.Left, Control.Top); }
            set { Control.Location = new sd.Point(value.X, value.Y); }
        }

        public bool Enabled
        {
            get { return Control.Enabled; }
            set { Control.Enabled = value; }
        }

        public bool Visible
        {
            get { return Control.Visible; }
            set { Control.Visible = value; }
        }

        public void SuspendLayout()
        {
            Control.SuspendLayout();
        }

        public void ResumeLayout()
        {
            Control.ResumeLayout();
        }

        public void OnPreLoad(EventArgs e)
        {
        }

        public void OnLoad(EventArgs e)
        {
        }

        public void OnLoadComplete(EventArgs e)
        {
        }

        /// <summary>
        /// The native control is parented where the layout adds it or the form takes it as content.
        /// </summary>
        public void SetParent(Container oldParent, Container newParent)
        {
        }

        /// <summary>
        /// No control here is made of other Eto controls.
        /// </summary>
        public IEnumerable<Control> VisualControls
        {
            get { return new Control[0]; }
        }

        /// <summary>
        /// In this stub this member and those below throw NotSupportedException, whereas Eto's
        /// Windows Forms handler implements them; Height is among them, although Width, Size and
        /// Location reach the native control.
        /// </summary>
        public void Invalidate(bool invalidateChildren) { throw new NotSupportedException(); }
        public void Invalidate(Rectangle rect, bool invalidateChildren) { throw new NotSupportedException(); }
        public void Focus() { throw new NotSupportedException(); }
        public void OnUnLoad(EventArgs e) { throw new NotSupportedException(); }
        public void MapPlatformCommand(string systemCommand, Command command) { throw new NotSupportedException(); }
        public PointF PointFromScreen(PointF point) { throw new NotSupportedException(); }
        public PointF PointToScreen(PointF point) { throw new NotSupportedException(); }
        public void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) { throw new NotSupportedException(); }
        public Window GetNativeParentWindow() { throw new NotSupportedException(); }
        public SizeF GetPreferredSize(SizeF availableSize) { throw new NotSupportedException(); }
        public void UpdateLayout() { throw new NotSupportedException(); }
        public bool CaptureMouse() { throw new NotSupportedException(); }
        public void ReleaseMouseCapture() { throw new NotSupportedException(); }
        public void AddGesture(Gesture gesture) { throw new NotSupportedException(); }
        public void ClearGestures() { throw new NotSupportedException(); }
        public void RemoveGesture(Gesture gesture) { throw new NotSupportedException(); }
        public Color BackgroundColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int Height { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool HasFocus { get { throw new NotSupportedException(); } }
        public IEnumerable<string> SupportedPlatformCommands { get { throw new NotSupportedException(); } }
        public string ToolTip { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Cursor Cursor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int TabIndex { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool TabStop { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool AllowDrop { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool IsMouseCaptured { get { throw new NotSupportedException(); } }
        public ContextMenu ContextMenu { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }
}
