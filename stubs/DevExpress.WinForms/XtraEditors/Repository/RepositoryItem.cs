// Stand-in for DevExpress WinForms (not on NuGet): an editor's settings.
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public bool AutoHeight { get; set; } = true;

        public virtual void BeginInit() { }

        public virtual void EndInit() { }
    }

    public class RepositoryItemButtonEdit : RepositoryItem
    {
        public List<EditorButton> Buttons { get; } = new List<EditorButton>();
    }

    public class RepositoryItemFontEdit : RepositoryItemButtonEdit
    {
    }
}
