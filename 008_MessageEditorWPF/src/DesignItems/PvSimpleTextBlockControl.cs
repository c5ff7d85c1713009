using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FileInterface;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Saving;

namespace MessageEditor_WPF.DesignItems {
	/// <summary>
	/// Plain one-colour text at a set font size (tag "simple"), drawn aliased as the sign's pixels
	/// show it. On a virtual-pixel sign the design is at twice the sign's pixels, so the text is
	/// shown twice as large.
	/// </summary>
	public class PvSimpleTextBlockControl : PvTextBlockControlBase, IPvUserControl, IPvSavable, IPvDuplicable, IPvAnimatedUserControl, IPvUserControlEffect {
		private readonly TextBlock textBlock = new TextBlock();

		public override PvDesignItemType DesignItemType => PvDesignItemType.SimpleText;
		public bool IsVirtualPixel { get; protected set; }

		public PvSimpleTextBlockControl(DesignerPane MyParent, Size ParentSize, bool IsRendering, bool IsVirtualPixel)
				: base(MyParent, ParentSize, IsRendering) {
			this.IsVirtualPixel = IsVirtualPixel;
			AntiAliasing = false;
			if (IsVirtualPixel)
				textBlock.LayoutTransform = new ScaleTransform(2, 2);
			SetContent(new Border { Child = textBlock });
			AddEditHelper();
		}

		public override void UpdateControl() {
			StyleText(textBlock, null, TextAlignment.Left);
		}

		public object SelfCopy() {
			return CopyCommonTo(new PvSimpleTextBlockControl(MyDesignerPane, MyParentSize, IsRendering, IsVirtualPixel));
		}

		public override string ToString() {
			return "Simple Text: \"" + MyText + "\"";
		}

		public void SaveToConfigStream(TagReader TagReader) {
			TagReader.SaveTagRoot("simple", true);
			SaveCommon(TagReader);
			TagReader.SaveTag("text", MyText);
			TagReader.SaveTagRoot("simple", false);
		}
		public void LoadFromConfigStream(TagReaderDataTypes Reader) {
			LoadUntil(Reader, "/simple", Tag => {
				if (Tag.Tag != "text")
					return false;
				MyText = Tag.StringResult;
				return true;
			});
		}
	}
}
