// Stand-in for Silverlight's RichTextBox and the text-document types it uses (Block, TextPointer, TextSelection, font styles, decorations).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Documents;

namespace System.Windows
{
    [TypeConverter(typeof(TextConverter<FontStyle>))]
    public struct FontStyle
    {
        internal string Name;

        public static bool operator ==(FontStyle left, FontStyle right)
        {
            return left.Name == right.Name;
        }

        public static bool operator !=(FontStyle left, FontStyle right)
        {
            return left.Name != right.Name;
        }

        public override bool Equals(object obj)
        {
            return obj is FontStyle && this == (FontStyle)obj;
        }

        public override int GetHashCode()
        {
            return (Name ?? "Normal").GetHashCode();
        }

        public override string ToString()
        {
            return Name ?? "Normal";
        }

        static FontStyle Parse(string text)
        {
            return new FontStyle { Name = text == "Normal" ? null : text };
        }
    }

    public static class FontStyles
    {
        public static FontStyle Normal
        {
            get { return new FontStyle(); }
        }

        public static FontStyle Italic
        {
            get { return new FontStyle { Name = "Italic" }; }
        }
    }

    public sealed class TextDecorationCollection
    {
    }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection();
    }
}

namespace System.Windows.Documents
{
    public partial class Inline
    {
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Inline), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Inline), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Inline), new PropertyMetadata(11.0));
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(Inline), null);
    }

    /// <summary>
    /// A position in the document: here an offset in characters.
    /// </summary>
    public sealed class TextPointer
    {
        internal TextPointer(int offset)
        {
            Offset = offset;
        }

        internal int Offset { get; private set; }

        public int CompareTo(TextPointer position)
        {
            return Offset.CompareTo(position.Offset);
        }
    }

    public class Block : DependencyObject
    {
        public TextAlignment TextAlignment { get; set; }

        public TextPointer ContentStart { get; internal set; }

        public TextPointer ContentEnd { get; internal set; }
    }

    public sealed class BlockCollection : Collection<Block>
    {
    }

    /// <summary>
    /// The selected text; the values applied to it are kept and read back.
    /// </summary>
    public sealed class TextSelection : DependencyObject
    {
        internal TextSelection()
        {
            Start = End = new TextPointer(0);
        }

        public TextPointer Start { get; internal set; }

        public TextPointer End { get; internal set; }

        /// <summary>
        /// Gives the value last applied to the selection, or the property's default, not the
        /// formatting of the selected text. Silverlight reads it from the text and gives UnsetValue
        /// where that formatting is mixed.
        /// </summary>
        public object GetPropertyValue(DependencyProperty formattingProperty)
        {
            return GetValue(formattingProperty);
        }

        public void ApplyPropertyValue(DependencyProperty formattingProperty, object value)
        {
            SetValue(formattingProperty, value);
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// Edits a document given as Xaml (a Section of paragraphs), kept as it was set.
    /// </summary>
    public class RichTextBox : Control
    {
        public RichTextBox()
        {
            Blocks = new BlockCollection();
            Selection = new TextSelection();
        }

        /// <summary>
        /// Setting Xaml does not fill Blocks, and formatting applied to Selection changes neither.
        /// In Silverlight both describe one document.
        /// </summary>
        public string Xaml { get; set; }

        public BlockCollection Blocks { get; private set; }

        public TextSelection Selection { get; private set; }
    }
}
