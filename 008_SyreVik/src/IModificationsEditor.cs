/*
 * Factory contract returning a Window for the modifications editor.
 */
using System.Windows;

namespace SyreVik
{
    public interface IModificationsEditor
    {
        Window CreateDialog();
    }
}
