// Stand-in for DevExpress WinForms (not on NuGet): shows each row of the grid's data source as one item built from
// an HTML template (the event QueryItemTemplate may choose it; the first template is the default). The template is
// read as XML: an <img> shows the image in the row's field its src names as ${Field}; an element with child
// elements stacks them; any other element shows its text, with each ${Field} replaced by the row's value; an
// element with an id raises ElementMouseClick. A click on an item focuses its row. CSS is not applied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Utils;
using DevExpress.Utils.Html;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Items
{
    public class ItemsView : BaseView
    {
        private int focusedRowHandle = -1;
        private GridControl keyGrid;

        public List<GridColumn> Columns { get; } = new List<GridColumn>();

        public object HtmlImages { get; set; }

        public List<HtmlTemplate> HtmlTemplates { get; } = new List<HtmlTemplate>();

        public ItemsViewOptionsSelection OptionsSelection { get; } = new ItemsViewOptionsSelection();

        public event QueryItemTemplateEventHandler QueryItemTemplate;

        public event KeyEventHandler KeyDown;

        public event ItemsViewHtmlElementMouseEventHandler ElementMouseClick;

        public object FocusedRowObject => GetRow(focusedRowHandle);

        /// <summary>The row of the data source a row handle stands for (its index here), or null.</summary>
        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? Rows[rowHandle] : null;

        /// <summary>The stand-in selects no text inside the items.</summary>
        public string SelectedText => "";

        private IList Rows => GridControl?.DataSource == null ? new object[0] : ListBindingHelper.GetList(GridControl.DataSource) as IList;

        public override void RefreshData()
        {
            if (GridControl == null || HtmlTemplates.Count == 0)
            {
                return;
            }
            if (keyGrid != GridControl)
            {
                keyGrid = GridControl;
                GridControl.KeyDown += (sender, e) => KeyDown?.Invoke(this, e);
            }
            var rows = Rows;
            GridControl.SuspendLayout();
            foreach (var item in GridControl.Controls.Cast<Control>().ToList())
            {
                item.Dispose();
            }
            int width = Math.Max(50, GridControl.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8);
            for (int i = 0; i < rows.Count; i++)
            {
                var query = new QueryItemTemplateEventArgs(i, rows[i], HtmlTemplates[0]);
                QueryItemTemplate?.Invoke(this, query);
                var item = Build(XElement.Parse("<item>" + query.Template.Template + "</item>"), rows[i], i, width);
                ((Panel)item).BorderStyle = BorderStyle.FixedSingle;
                item.MinimumSize = new Size(width, 0);
                GridControl.Controls.Add(item);
            }
            Highlight();
            GridControl.ResumeLayout(true);
        }

        public void MoveLast()
        {
            focusedRowHandle = Rows.Count - 1;
            Highlight();
            if (GridControl != null && focusedRowHandle >= 0 && focusedRowHandle < GridControl.Controls.Count)
            {
                GridControl.ScrollControlIntoView(GridControl.Controls[focusedRowHandle]);
            }
        }

        private void Highlight()
        {
            if (GridControl == null)
            {
                return;
            }
            for (int i = 0; i < GridControl.Controls.Count; i++)
            {
                GridControl.Controls[i].BackColor = i == focusedRowHandle ? SystemColors.Highlight : GridControl.BackColor;
                GridControl.Controls[i].ForeColor = i == focusedRowHandle ? SystemColors.HighlightText : GridControl.ForeColor;
            }
        }

        private Control Build(XElement element, object row, int rowHandle, int width)
        {
            Control control;
            if (element.Name.LocalName == "img")
            {
                control = new PictureBox { Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom, Image = Value(row, (string)element.Attribute("src")) as Image };
            }
            else if (element.HasElements || element.Parent == null)
            {
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                panel.Controls.AddRange(element.Elements().Select(child => Build(child, row, rowHandle, width - 10)).ToArray());
                control = panel;
            }
            else
            {
                string text = Regex.Replace(element.Value, @"\$\{(\w+)\}", m => Convert.ToString(Value(row, m.Value)));
                control = new Label { Text = text, AutoSize = true, MaximumSize = new Size(width, 0) };
            }
            string id = (string)element.Attribute("id");
            control.Click += (sender, e) =>
            {
                focusedRowHandle = rowHandle;
                Highlight();
                if (id != null)
                {
                    var bounds = GridControl.RectangleToClient(control.RectangleToScreen(control.ClientRectangle));
                    ElementMouseClick?.Invoke(this, new ItemsViewHtmlElementMouseEventArgs(id, rowHandle, bounds));
                }
            };
            if (id != null)
            {
                control.Name = id;
                control.Cursor = Cursors.Hand;
            }
            return control;
        }

        /// <summary>The row's value of the field a "${Field}" names.</summary>
        private static object Value(object row, string placeholder)
        {
            var match = Regex.Match(placeholder ?? "", @"^\$\{(\w+)\}$");
            return match.Success ? TypeDescriptor.GetProperties(row)[match.Groups[1].Value]?.GetValue(row) : null;
        }
    }

    public class ItemsViewOptionsSelection
    {
        public DefaultBoolean AllowContentSelection { get; set; }
    }
}
