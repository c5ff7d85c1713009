/*
 * Base for the GUI hooks a controller forwards to: display-board discovery, selection and purging.
 * Here every hook throws, so code running without a derived GUI class must not call them. Copy
 * returns a new empty instance and does not carry over lDisplayBoards or gOverlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace FrameControl
{
    public class ConfigGUIElements
    {
        /// <summary>
        /// Typed as object so this class needs no GUI types; it starts as an empty List of object.
        /// </summary>
        public object lDisplayBoards = null;
        public object gOverlay = null;

        public ConfigGUIElements()
        {
            this.lDisplayBoards = new List<object>();
        }

        public virtual ConfigGUIElements Copy()
        {
            ConfigGUIElements cgeReturn = new ConfigGUIElements();
            return cgeReturn;
        }

        public virtual void AddDisplayBoard(object DisplayBoardControlObject)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }

        /// <summary>
        /// Takes height before width, while FindDisplayBoardsLocal takes width before height;
        /// Controller passes its values in the matching order for each.
        /// </summary>
        public virtual void FindDisplayBoards(object lBoards, int XOffset, int YOffset, DisplayBoardDef dbDef, HWController hwcInternal, int PixelHeight, int PixelWidth, Controller cParent)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }
        public virtual void FindDisplayBoardsLocal(object lBoards, int iXOffset, int iYOffset, DisplayBoardDef dbDef, HWController hwcInternal, int PixelWidth, int PixelHeight, Controller cParent)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }

        public virtual void Select(bool ShowOutputText)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }

        public virtual void SelectDisplayBoard(Point p, bool ShowOutputText)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }

        public virtual void SelectControllerOrDisplayBoard(Point p, bool ShowOutputText)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }

        public virtual void UnselectAllDisplayBoards(bool HideOutputText)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }

        public virtual void UnSelect(bool HideOutputText)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }

        public virtual void PurgeBoards(int XOffset, int YOffset, DisplayBoardDef dbDef, HWController hwcInternal)
        {
            throw new Exception("Cannot Execute GUI code from Logic code base");
        }
    }
}
