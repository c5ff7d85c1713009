/*
 * Collects the layers of one output frame along with its background color and hold time.
 * AddLiveDataToSavingFrame turns a live-data control into a PvRenderSavingFontTableHelper layer.
 * It looks the font GUID up in a PvRenderSavingHelper, which must already have written its font
 * tables.
 */
using System;
using System.Collections.Generic;
using MessageEditor_WPF.DesignItems;
using System.Windows;
using System.Windows.Media;

namespace MessageEditor_WPF.Rendering
{
    public class PvRenderSavingFrameHelper
    {        
        public UInt32 BackgroundColor { get; set; }

        /// <summary>
        /// PvRenderSavingHelper.WriteFrame writes these in list order and reports their count as
        /// the layer number.
        /// </summary>
        public List<PvRenderSavingLayerHelper> Layers { get; protected set; }

        public Int32 HoldTime { get; set; }

        public PvRenderSavingFrameHelper()
        {
            Layers = new List<PvRenderSavingLayerHelper>();
        }

        public void AddLiveDataToSavingFrame(PvLiveDataControl liveData, Int32 id, Size layerSize, PvRenderSavingHelper FontTableLookup)
        {
            Color c = (liveData.MyForeground.MyBrush as SolidColorBrush).Color;
            // Packs the channels as ARGB, for example A=255, R=0x10, G=0x20, B=0x30 gives
            // 0xFF102030.
            UInt32 argbColor = (UInt32)(c.A << 24 | c.R << 16 | c.G << 8 | c.B);
            // Digits and space are common to every type. Each case adds only the symbols that type
            // displays, for example Time becomes " 1234567890:AMP". Other types keep the base set.
            String characterSet = " 1234567890";
            
            switch (liveData.MyLiveDataType)
            {
                case LiveDataTypes.Date:
                    characterSet += "/-";
                    break;
                case LiveDataTypes.Temperature:
                    characterSet += "-°";
                    break;
                case LiveDataTypes.Time:
                    characterSet += ":AMP";
                    break;
            }

            PvFontTable temp = new PvFontTable(liveData.MyFontFamily.Source, liveData.MyFontSize, characterSet);
            Point locValue = liveData.MyLocation;
            Point start = new Point(locValue.X, locValue.Y);

            // Virtual-pixel controls have their position halved, so (10,7) becomes (5,3.5).
            if (liveData.IsVirtualPixel)
            {
                locValue = liveData.MyLocation;
                Double x = locValue.X / 2;
                locValue = liveData.MyLocation;
                start = new Point(x, locValue.Y / 2);
            }

            PvRenderSavingFontTableHelper Helper = new PvRenderSavingFontTableHelper()
            {
                LayerName = "livedata",
                LayerSize = layerSize,
                StartPosition = start,
                LayerType = LayerTypes.TimeLayer,
                ArgbColor = argbColor,
                FontTable = temp,
                LiveDataType = liveData.MyLiveDataType,
                LayerID = id,
                FontGUID = FontTableLookup.GetFontGUID(temp.FontFamilyName + temp.FontSize),
                Data = new Byte[1]
            };

            Layers.Add(Helper);
        }
    }
}
