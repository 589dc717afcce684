// Stand-in for DevExpress WinForms (not on NuGet): the document of a rich edit box, in character positions of its
// text. Ranges it hands out follow its edits, as the real ones do: a range after an edit moves, a range over
// replaced text then covers the new text.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.XtraRichEdit.API.Native
{
    public class Document
    {
        private readonly RichTextBox box;
        private readonly List<WeakReference<DocumentRange>> ranges = new List<WeakReference<DocumentRange>>();

        public Document(RichTextBox box)
        {
            this.box = box;
            DefaultCharacterProperties = new CharacterProperties(box);
        }

        public CharacterProperties DefaultCharacterProperties { get; }

        public DocumentPosition CaretPosition
        {
            get => new DocumentPosition(box.SelectionStart);
            set => box.Select(value.ToInt(), 0);
        }

        public DocumentRange Selection => Track(box.SelectionStart, box.SelectionLength);

        public DocumentRange Range => Track(0, box.TextLength);

        public DocumentRange CreateRange(int start, int length) => Track(start, length);

        public string GetText(DocumentRange range) => box.Text.Substring(range.Start.ToInt(), range.Length);

        public DocumentRange InsertText(DocumentPosition position, string text)
        {
            Edit(position.ToInt(), 0, text);
            return Track(position.ToInt(), text.Length);
        }

        public void Replace(DocumentRange range, string text) => Edit(range.Start.ToInt(), range.Length, text);

        private void Edit(int start, int length, string text)
        {
            box.Select(start, length);
            box.SelectedText = text;
            ranges.RemoveAll(reference => !reference.TryGetTarget(out _));
            foreach (var reference in ranges)
            {
                reference.TryGetTarget(out var range);
                range.Move(start, length, text.Length);
            }
        }

        private DocumentRange Track(int start, int length)
        {
            var range = new DocumentRange(start, length);
            ranges.Add(new WeakReference<DocumentRange>(range));
            return range;
        }
    }

    public class DocumentPosition
    {
        private readonly int position;

        public DocumentPosition(int position)
        {
            this.position = position;
        }

        public int ToInt() => position;
    }

    public class DocumentRange
    {
        private int start;
        private int end;

        internal DocumentRange(int start, int length)
        {
            this.start = start;
            end = start + length;
        }

        public DocumentPosition Start => new DocumentPosition(start);
        public DocumentPosition End => new DocumentPosition(end);
        public int Length => end - start;

        /// <summary>
        /// Follows the replacement of removed characters from editStart by inserted ones.
        /// </summary>
        internal void Move(int editStart, int removed, int inserted)
        {
            start = Moved(start, editStart, removed, inserted);
            end = Moved(end, editStart, removed, inserted);
        }

        private static int Moved(int position, int editStart, int removed, int inserted)
        {
            if (position <= editStart)
            {
                return position;
            }
            return position >= editStart + removed ? position + inserted - removed : editStart;
        }
    }

    /// <summary>
    /// The box's default font: name and size.
    /// </summary>
    public class CharacterProperties
    {
        private readonly RichTextBox box;

        internal CharacterProperties(RichTextBox box)
        {
            this.box = box;
        }

        public string FontName
        {
            get => box.Font.Name;
            set => box.Font = new System.Drawing.Font(value, box.Font.Size, box.Font.Style);
        }

        public float? FontSize
        {
            get => box.Font.Size;
            set => box.Font = new System.Drawing.Font(box.Font.FontFamily, value ?? box.Font.Size, box.Font.Style);
        }
    }
}
