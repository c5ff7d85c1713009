/*
 * A box of text whose box size stretches the glyphs through the base class's viewbox, with an
 * optional glyph outline drawn over the text in the same grid cell. UpdateControl passes the
 * chosen alignment to the shared StyleText and paints the background on the grid. Saving writes
 * the text and alignment tags after the shared tags, and loading reads them back by name through
 * the base's LoadUntil.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using FileInterface;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Saving;

namespace MessageEditor_WPF.DesignItems {
	/// <summary>
	/// A block of text (tag "textblock"). Like an image, its box size scales the text; the ribbon
	/// sets font, colours, decorations, alignment and anti-aliasing, and a double click edits the
	/// text in place.
	/// </summary>
	public class PvTextBlockControl : PvTextBlockControlBase, IPvUserControl, IPvOutlineUserControl, IPvSavable, IPvDuplicable, IPvAnimatedUserControl, IPvUserControlEffect {
		/// <summary>
		/// Public, unlike the other items' text blocks.
		/// </summary>
		public readonly TextBlock textBlock = new TextBlock();
		private readonly Path outline = new Path();
		private readonly Grid grid = new Grid();

		public override PvDesignItemType DesignItemType => PvDesignItemType.TextBlock;

		/// <summary>
		/// The text colour under the name the ribbon uses for the text block.
		/// </summary>
		public IPvDesignerBrush MyForground {
			get { return MyForeground; }
			set { MyForeground = value; }
		}
		/// <summary>
		/// The same dependency property object as MyForegroundProperty, so both names share one
		/// value.
		/// </summary>
		public static readonly DependencyProperty MyForgroundProperty = MyForegroundProperty;

		public TextAlignment MyTextAlignment {
			get { return (TextAlignment)GetValue(MyTextAlignmentProperty); }
			set { SetValue(MyTextAlignmentProperty, value); }
		}
		public static readonly DependencyProperty MyTextAlignmentProperty =
				DependencyProperty.Register(nameof(MyTextAlignment), typeof(TextAlignment), typeof(PvTextBlockControl),
						new PropertyMetadata(TextAlignment.Left, (d, e) => (d as PvTextBlockControl).CallVisualChanged()));

		public PvTextBlockControl(DesignerPane MyParent, Size ParentSize, bool IsRendering)
				: base(MyParent, ParentSize, IsRendering) {
			grid.Children.Add(textBlock);
			grid.Children.Add(outline);
			SetContent(grid);
			AddEditHelper();
		}

		public override void UpdateControl() {
			// The outline is built with the same alignment as the text, so it lines up with every
			// line of multi-line text.
			StyleText(textBlock, outline, MyTextAlignment);
			// The background fills the whole grid behind the text; a null designer brush leaves it
			// unpainted.
			grid.Background = BrushOf(MyBackground);
		}

		public object SelfCopy() {
			// Alignment is the only value beyond the shared ones that the text block keeps.
			PvTextBlockControl copy = CopyCommonTo(new PvTextBlockControl(MyDesignerPane, MyParentSize, IsRendering));
			copy.MyTextAlignment = MyTextAlignment;
			return copy;
		}

		public override string ToString() {
			return "Text: \"" + MyText + "\"";
		}

		public void SaveToConfigStream(TagReader TagReader) {
			TagReader.SaveTagRoot("textblock", true);
			SaveCommon(TagReader);
			TagReader.SaveTag("text", MyText);
			TagReader.SaveTag("alignment", MyTextAlignment.ToString());
			TagReader.SaveTagRoot("textblock", false);
		}
		public void LoadFromConfigStream(TagReaderDataTypes Reader) {
			LoadUntil(Reader, "/textblock", Tag => {
				switch (Tag.Tag) {
					case "text":
						MyText = Tag.StringResult;
						return true;
					case "alignment":
						// Reverses MyTextAlignment.ToString(); an unknown name makes Enum.Parse
						// throw.
						MyTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), Tag.StringResult);
						return true;
				}
				return false;
			});
		}
	}
}
