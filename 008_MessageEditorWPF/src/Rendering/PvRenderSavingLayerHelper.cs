/*
 * Holds one layer's position, size, type and optional raw bytes, and writes them as tags through a
 * TagReader. WriteData opens a "layer" root tag, writes the fields through WriteMiddleData, then
 * closes that root. Subclasses can override WriteData and still reuse WriteMiddleData.
 */
using FileInterface;
using MessageEditor_WPF.Utilities;
using System.Windows;

namespace MessageEditor_WPF.Rendering
{
    public class PvRenderSavingLayerHelper
    {
        public int LayerID { get; set; }
        public LayerTypes LayerType { get; set; }
        public Point StartPosition { get; set; }
        public Size LayerSize { get; set; }
        public string LayerName { get; set; }
        public byte[] Data { get; set; }

        public PvRenderSavingLayerHelper()
        {
        }

        public virtual void WriteData(TagReader Writer)
        {
            // The call with true opens the layer element and the matching call with false closes
            // it, so the middle tags must be written between them.
            Writer.SaveTagRoot("layer", true);

            WriteMiddleData(Writer);

            Writer.SaveTagRoot("layer", false);
        }

        /// <summary>
        /// This writes the data needed to produce a movie file.
        /// </summary>
        /// <returns></returns>
        protected void WriteMiddleData(TagReader Writer)
        {
            Writer.SaveTag("layerid", LayerID.ToString());
            Writer.SaveTag("layertype", LayerType.GetDescription());
            Writer.SaveTag("x", StartPosition.X.ToString());
            Writer.SaveTag("y", StartPosition.Y.ToString());
            Writer.SaveTag("width", LayerSize.Width.ToString());
            Writer.SaveTag("height", LayerSize.Height.ToString());
            // A single space is written as the name regardless of LayerName.
            Writer.SaveTag("name", " ");


            // The data tag is left out entirely when Data is null.
            if (Data != null)
            {
                Writer.SaveTag("data", Data);
            }
        }
    }
}
