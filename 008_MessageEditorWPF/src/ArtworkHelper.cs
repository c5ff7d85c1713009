/*
 * Hands out the rotate-handle cursors, reading each cursor resource from the application's
 * assembly once and keeping it in a static dictionary keyed by corner for every later call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MessageEditor_WPF
{
    public static class ArtworkHelper
    {
        private static readonly Dictionary<RotateCorner, Cursor> RotateCursors = new Dictionary<RotateCorner, Cursor>();

        /// <summary>
        /// The rotate cursor drawn for a corner (Artwork/Cursors/Rotate&lt;corner&gt;.cur), loaded once.
        /// </summary>
        public static Cursor GetRotateCursor(RotateCorner corner)
        {
            Cursor cursor;
            if (!RotateCursors.TryGetValue(corner, out cursor))
            {
                // The corner's enum name completes the file name, so RotateCorner.TopLeft reads
                // RotateTopLeft.cur.
                var uri = new Uri("pack://application:,,,/MessageEditor;component/Artwork/Cursors/Rotate" + corner + ".cur");
                cursor = new Cursor(Application.GetResourceStream(uri).Stream);
                RotateCursors[corner] = cursor;
            }
            return cursor;
        }
    }
}
