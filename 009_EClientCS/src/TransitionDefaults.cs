/*
 * Groups three integer parameters with a name into one value type that has no behavior of its own.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;
using MColor = System.Windows.Media.Color;
using WinForms = System.Windows.Forms;

namespace E_ClientCS
{
    internal struct TransitionDefaults
    {
        public int iParam1, iParam2, iParam3;

        public string sName;
    }
}
