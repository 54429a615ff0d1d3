// Replacement for Emoji.Wpf, which no package registry serves: EmjTextBlock is a plain TextBlock, so
// emoji show as the system font draws them rather than as the library's colour glyphs.
using System.Windows.Controls;

namespace Emoji.Wpf
{
    public class EmjTextBlock : TextBlock
    {
    }
}
