/*
 * Holds one shared UI constant: the node icon size, which is 16.
 */
using System.Windows;

namespace Lorvaren.SoftVis.UI
{
    public static class UiConstants
    {
        public const double NodeIconSize = 16;
    }
}
